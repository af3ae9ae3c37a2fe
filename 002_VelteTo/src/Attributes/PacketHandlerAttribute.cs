/*
 * Data-free tag, placed at most once per method, not inherited.
 */
using System;

namespace VelteTo.Attributes
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
    public class PacketHandlerAttribute : Attribute
    {
    }
}
