using VelteTo.Network;
using UnityEngine;

namespace VelteTo.Components
{
    /// <summary>
    /// The class of a character: its title and class values, as the server's ClassState gives them.
    /// </summary>
    public class ClassComponent : MonoBehaviour
    {
        public ClassStats ClassStats { get; private set; }

        public void RestoreState(ClassState state)
        {
            ClassStats = state.ClassStats;
        }
    }
}
