/*
 * Decodes the full inventory, id 19, as a UInt64 count followed by that many entries, each read in
 * tuple order into the Items list.
 */
using System.Collections.Generic;

namespace VelteTo.Network.Packets;

public class InventoryPacket : NetworkPacket
{
    public override byte PacketId => 19;

    /// Item index, resId, quantity, property bag JSON
    public List<(byte, long, uint, string)> Items { get; set; }

    public override void Serialize(NetworkBufferWriter writer)
    {
    }

    public static InventoryPacket Deserialize(NetworkBufferReader reader)
    {
        // The count is a UInt64, so the loop counter is a ulong as well. A count of zero gives an
        // empty Items list rather than null.
        ulong invLength = reader.ReadUInt64();
        
        List<(byte, long, uint,string)> items = new List<(byte, long, uint, string)>();

        for (ulong i = 0; i < invLength; i++)
        {
            byte idx = reader.ReadUInt8();
            long resId = reader.ReadInt64();
            uint quantity = reader.ReadUInt32();
            string propertyBagJson = reader.ReadString();

            items.Add((idx, resId, quantity, propertyBagJson));
        }
        
        return new InventoryPacket
        {
            Items = items
        };
    }
}
