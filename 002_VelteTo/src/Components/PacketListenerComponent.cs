/*
 * Lets a scene object handle one packet id through a UnityEvent wired in the inspector; the
 * handler is registered with NetworkManager while the component is enabled and removed when it is
 * disabled.
 */
using System;
using VelteTo.Managers;
using VelteTo.Network.Packets;
using UnityEngine;
using UnityEngine.Events;

namespace VelteTo.Components
{
    [Serializable]
    public class PacketHandlerEvent : UnityEvent<NetworkPacket>
    {
    }

    public class PacketListenerComponent : MonoBehaviour
    {
        private void OnEnable()
        {
            NetworkManager.RegisterPacketHandler(_packetId, _handler);
        }

        private void OnDisable()
        {
            NetworkManager.DeregisterPacketHandler(_packetId, _handler);
        }

        [SerializeField] public byte _packetId;

        [SerializeField] public PacketHandlerEvent _handler;
    }
}
