/*
 * Decodes an entity's movement path: its network id, a UInt64 point count, then that many X/Y
 * float pairs, kept in wire order in Dests.
 */
using System.Collections.Generic;

// Represents a packet containing movement data for an entity in the network.
namespace VelteTo.Network.Packets;

public class MovePacket : NetworkPacket
{
    /// <summary>
    /// Shares id 4 with MoveRequestPacket, which writes a single X/Y pair instead of reading a
    /// list.
    /// </summary>
    public override byte PacketId => 4;
    
    public ulong NetworkEntityId { get; set; }
    public List<(float, float)> Dests { get; set; }

    public override void Serialize(NetworkBufferWriter writer)
    {
    }

    public static MovePacket Deserialize(NetworkBufferReader reader)
    {
        var entId = reader.ReadUInt64();
        var len = reader.ReadUInt64();

        var points = new List<(float, float)>();

        for (ulong i = 0; i < len; i++)
        {
            var x = reader.ReadFloat();
            var y = reader.ReadFloat();
            points.Add((x, y));
        }

        return new MovePacket() { NetworkEntityId = entId, Dests = points};
    }
}
