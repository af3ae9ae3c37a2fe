/*
 * Incoming signal that the cooking window closed. It has no body, so Deserialize reads nothing
 * from the reader.
 */
namespace VelteTo.Network.Packets
{
    public class CookingClosePacket : NetworkPacket
    {
        public override byte PacketId => 32;

        public override void Serialize(NetworkBufferWriter writer)
        {
        }

        public static CookingClosePacket Deserialize(NetworkBufferReader reader)
        {
            return new CookingClosePacket();
        }
    }
}
