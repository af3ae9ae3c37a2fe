/*
 * Incoming end of a cook. Deserialize reads the current quantity as a 32-bit value, then a status
 * byte cast to CookingStatus without a range check. Serialize writes nothing.
 */
namespace VelteTo.Network.Packets
{
    public class CookingFinishPacket : NetworkPacket
    {
        public override byte PacketId => 39;

        public uint CurrentQuantity { get; set; }
        public CookingStatus Status { get; set; }

        public override void Serialize(NetworkBufferWriter writer)
        {
        }

        public static CookingFinishPacket Deserialize(NetworkBufferReader reader)
        {
            return new CookingFinishPacket
            {
                CurrentQuantity = reader.ReadUInt32(),
                Status = (CookingStatus)reader.ReadUInt8()
            };
        }
    }
}
