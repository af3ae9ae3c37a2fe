/*
 * Asks to close the cooking window; the packet is only its id, with no body.
 */
namespace VelteTo.Network.Packets
{
    public class CookingCloseRequestPacket : NetworkPacket
    {
        public override byte PacketId => 31;

        public override void Serialize(NetworkBufferWriter writer)
        {
        }
    }
}
