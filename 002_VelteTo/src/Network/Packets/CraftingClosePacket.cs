/*
 * Incoming signal that the crafting window closed. It carries no fields, and Deserialize consumes
 * nothing.
 */
namespace VelteTo.Network.Packets
{
    public class CraftingClosePacket : NetworkPacket
    {
        public override byte PacketId => 75;

        public override void Serialize(NetworkBufferWriter writer)
        {
        }

        public static CraftingClosePacket Deserialize(NetworkBufferReader reader)
        {
            return new CraftingClosePacket();
        }
    }
}
