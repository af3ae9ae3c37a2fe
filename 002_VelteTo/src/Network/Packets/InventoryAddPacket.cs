/*
 * Decodes one added inventory item into the Item tuple. Its fields are read back to back in tuple
 * order with no count prefix, unlike the list in InventoryPacket. Serialize writes nothing.
 */
namespace VelteTo.Network.Packets;

public class InventoryAddPacket : NetworkPacket
{
    public override byte PacketId => 20;

    // Item index, resource id, quantity, property bag JSON of 1
    public (byte, long, uint, string) Item { get; set; }
    public override void Serialize(NetworkBufferWriter writer)
    {
    }

    public static InventoryAddPacket Deserialize(NetworkBufferReader reader) => new InventoryAddPacket
    {
        Item = (reader.ReadUInt8(), reader.ReadInt64(), reader.ReadUInt32(), reader.ReadString())
    };
}
