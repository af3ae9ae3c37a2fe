/*
 * Dispatches decoded packets by their type to methods on a host object. The static constructor
 * runs once for each closed type T. It scans T's instance methods marked with
 * PacketHandlerAttribute and maps each method's single NetworkPacket parameter type to that
 * method. HandlePacket looks up the packet's exact runtime type and invokes the matching method on
 * the host given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VelteTo.Attributes;
using VelteTo.Network.Packets;

namespace VelteTo.Network {
    public class PacketHandler<T> {
        const BindingFlags kFindMethodFlags =
            BindingFlags.Instance |
            BindingFlags.Public |
            BindingFlags.NonPublic;

        T m_host;
        static Dictionary<Type, MethodInfo> s_handlers;

        public PacketHandler(T host) {
            m_host = host;
        }

        /// <summary>
        /// Any validation failure thrown here surfaces as a TypeInitializationException on first
        /// use of PacketHandler&lt;T&gt;, and that T stays unusable afterwards.
        /// </summary>
        static PacketHandler() {
            s_handlers = new Dictionary<Type, MethodInfo>();
            foreach (var method in typeof(T).GetMethods(kFindMethodFlags).Where(m => m.GetCustomAttribute<PacketHandlerAttribute>() != null)) {
                var @params = method.GetParameters();
                if (@params.Count() != 1) {
                    throw new InvalidOperationException($"PacketHandler {method.Name} must have exactly 1 parameter!");
                }
                if (!typeof(NetworkPacket).IsAssignableFrom(@params[0].ParameterType)) {
                    throw new InvalidOperationException($"PacketHandler {method.Name} parameter must inherit from NetworkPacket.");
                }
                if (s_handlers.ContainsKey(@params[0].ParameterType)) {
                    throw new InvalidOperationException($"PacketHandler {method.Name} targets an already handled packet type! ({@params[0].ParameterType.Name})");
                }
                s_handlers[@params[0].ParameterType] = method;
            }
        }

        public void HandlePacket(NetworkPacket packet) {
            // The lookup uses the exact runtime type, so a handler taking a base packet type is
            // not called for derived packets; a packet with no handler is dropped silently.
            if (!s_handlers.ContainsKey(packet.GetType())) {
                return;
            }
            MethodInfo method = s_handlers[packet.GetType()];

            // An exception thrown inside the handler reaches the caller wrapped in a
            // TargetInvocationException.
            method.Invoke(m_host, new object[] { packet });
        }
    }
}
