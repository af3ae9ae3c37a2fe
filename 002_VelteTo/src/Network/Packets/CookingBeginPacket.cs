/*
 * Incoming start of a cook. Deserialize reads the output item's resource id as a signed 64-bit
 * value, the 32-bit target quantity, then the cook time in seconds as a float, in that order.
 */
namespace VelteTo.Network.Packets
{
    public class CookingBeginPacket : NetworkPacket
    {
        public override byte PacketId => 38;

        public long OutputItemResId { get; set; }
        public uint TargetQuantity { get; set; }
        public float CookTimeSeconds { get; set; }

        public override void Serialize(NetworkBufferWriter writer)
        {
        }

        public static CookingBeginPacket Deserialize(NetworkBufferReader reader)
        {
            return new CookingBeginPacket
            {
                OutputItemResId = reader.ReadInt64(),
                TargetQuantity = reader.ReadUInt32(),
                CookTimeSeconds = reader.ReadFloat()
            };
        }
    }
}
