/*
 * Base for the packet types: a fixed one-byte PacketId plus a Serialize that writes the body.
 */
using System;

namespace VelteTo.Network.Packets;

[Serializable]
public abstract class NetworkPacket
{
    public abstract byte PacketId { get; }
    public const int PacketHeaderSize = 3;

    public abstract void Serialize(NetworkBufferWriter writer);
}
