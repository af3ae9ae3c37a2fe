/*
 * Decodes a server heal notice: the entity's network id as UInt64, the amount as UInt32, then one
 * byte cast to HealType. Serialize writes nothing.
 */
namespace VelteTo.Network.Packets;

public class HealPacket : NetworkPacket
{
    public override byte PacketId => 28;
    
    public ulong EntNetId { get; set; }
    public uint Amount { get; set; }
    public HealType HealType { get; set; }

    public override void Serialize(NetworkBufferWriter writer)
    {
    }

    public static HealPacket Deserialize(NetworkBufferReader reader) => new HealPacket
    {
        EntNetId = reader.ReadUInt64(),
        Amount = reader.ReadUInt32(),
        HealType = (HealType)reader.ReadUInt8()
    };
}
