/*
 * Asks to start cooking a given quantity, sent as a single 32-bit value under id 37.
 */
namespace VelteTo.Network.Packets
{
    public class CookingBeginRequestPacket : NetworkPacket
    {
        public override byte PacketId => 37;

        public uint CookQuantity { get; set; }

        public override void Serialize(NetworkBufferWriter writer)
        {
            writer.WriteUInt32(CookQuantity);
        }
    }
}
