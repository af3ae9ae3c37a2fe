/*
 * Decodes a speech message, id 10: the entity's network id as UInt64, then the message string.
 * Serialize writes nothing.
 */
using VelteTo.Network;
using UnityEngine;

namespace VelteTo.Network.Packets;

public class SpeakPacket : NetworkPacket
{
    public override byte PacketId => 10;

    public ulong EntNetId { get; set; }
    public string Message {get; set;}

    public override void Serialize(NetworkBufferWriter writer)
    {
    }

    public static SpeakPacket Deserialize(NetworkBufferReader reader)
    {
        return new SpeakPacket
        {
            EntNetId = reader.ReadUInt64(),
            Message = reader.ReadString(),
        };
    }
}
