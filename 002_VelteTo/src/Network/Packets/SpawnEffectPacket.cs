/*
 * Decodes an effect spawn, id 90: the effect resource id as Int64, then the X and Z positions as
 * floats, in that order. No Y value is sent.
 */
namespace VelteTo.Network.Packets;

public class SpawnEffectPacket : NetworkPacket
{
    public override byte PacketId => 90;
    
    public long EffectResId {get;set;}
    public float PositionX {get;set;}
    public float PositionZ {get;set;}

    public override void Serialize(NetworkBufferWriter writer)
    {
    }

    public static SpawnEffectPacket Deserialize(NetworkBufferReader reader)
    {
        return new SpawnEffectPacket
        {
            EffectResId = reader.ReadInt64(),
            PositionX = reader.ReadFloat(), 
            PositionZ = reader.ReadFloat()
        };
    }
}
