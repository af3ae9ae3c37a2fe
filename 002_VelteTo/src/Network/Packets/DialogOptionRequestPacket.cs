/*
 * Sends the chosen dialog option as a single byte, so only indices 0 to 255 can be sent.
 */
namespace VelteTo.Network.Packets
{
    public class DialogOptionRequestPacket : NetworkPacket
    {
        public override byte PacketId => 59;

        public byte OptionIdx { get; set; }

        public override void Serialize(NetworkBufferWriter writer)
        {
            writer.WriteUInt8(OptionIdx);
        }
    }
}
