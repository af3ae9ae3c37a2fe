/*
 * Both Verify overloads return the condition unchanged, so a check can sit directly inside an if.
 */
using UnityEngine;
namespace JaldeTro
{
    public class Debug
    {
        public static bool Verify(bool condition,string message)
        {
            return condition;
        }

        public static bool Verify(bool condition)
        {
            return condition;
        }

    }
}
