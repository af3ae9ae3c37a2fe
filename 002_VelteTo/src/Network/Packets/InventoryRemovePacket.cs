/*
 * Decodes an inventory removal into the Item tuple: one byte, then a UInt32, read in that order.
 * Serialize writes nothing.
 */
namespace VelteTo.Network.Packets;

public class InventoryRemovePacket : NetworkPacket
{
    public override byte PacketId => 21;
    public (byte, uint) Item { get; set; }

    public override void Serialize(NetworkBufferWriter writer)
    {
    }

    public static InventoryRemovePacket Deserialize(NetworkBufferReader reader) => new InventoryRemovePacket
    {
        Item = (reader.ReadUInt8(), reader.ReadUInt32())
    };
}
