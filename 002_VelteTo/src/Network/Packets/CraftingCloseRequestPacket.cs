/*
 * Asks to close the crafting window with an empty body under id 74.
 */
namespace VelteTo.Network.Packets
{
    public class CraftingCloseRequestPacket : NetworkPacket
    {
        public override byte PacketId => 74;

        public override void Serialize(NetworkBufferWriter writer)
        {
        }
    }
}
