/*
 * Builds a cast request with id 83, writing the target entity's network id as UInt64 and then the
 * ritual id as Int64.
 */
namespace VelteTo.Network.Packets;

public class RitualCastRequestPacket : NetworkPacket
{
    public override byte PacketId => 83;

    public ulong TargetEntNetId {get;set;}
    public long RitualId {get;set;}

    public override void Serialize(NetworkBufferWriter writer)
    {
        writer.WriteUInt64(TargetEntNetId);
        writer.WriteInt64(RitualId);
    }
}
