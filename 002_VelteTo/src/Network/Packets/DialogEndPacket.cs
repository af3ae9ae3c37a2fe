/*
 * Incoming signal that a dialog has ended. It has no body, so Deserialize returns a new instance
 * without reading.
 */
namespace VelteTo.Network.Packets
{
    public class DialogEndPacket : NetworkPacket
    {
        public override byte PacketId => 60;

        public override void Serialize(NetworkBufferWriter writer)
        {
        }

        public static DialogEndPacket Deserialize(NetworkBufferReader reader)
        {
            return new DialogEndPacket();
        }
    }
}
