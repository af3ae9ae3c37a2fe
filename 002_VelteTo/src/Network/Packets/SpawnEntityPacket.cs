/*
 * Decodes a single entity spawn, id 8, by passing the reader to EntityData.Deserialize. Data is
 * null if any of the entity's states fails to decode.
 */
using VelteTo.Network.Packets;
using UnityEngine;

namespace VelteTo.Network.Packets;

public class SpawnEntityPacket : NetworkPacket
{
    public override byte PacketId => 8;

    public EntityData Data { get; private set; }
    public override void Serialize(NetworkBufferWriter writer)
    {
    }

    public static SpawnEntityPacket Deserialize(NetworkBufferReader reader) => new SpawnEntityPacket
    {
        Data = EntityData.Deserialize(reader)
    };
}
