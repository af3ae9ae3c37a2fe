/*
 * Incoming chat line. Deserialize reads the sender's 64-bit player id, the sender name, a channel
 * byte cast to ChatChannel, then the message text. It uses id 5, like ChatRequestPacket, which
 * sends only the message.
 */
namespace VelteTo.Network.Packets
{
    public class ChatPacket : NetworkPacket
    {
        public override byte PacketId => 5;

        public ulong PlayerId { get; set; }
        public string SenderUsername { get; set; }
        public ChatChannel Channel { get; set; }
        public string Message { get; set; }

        public override void Serialize(NetworkBufferWriter writer)
        {
        }

        public static ChatPacket Deserialize(NetworkBufferReader reader)
        {
            return new ChatPacket
            {
                PlayerId = reader.ReadUInt64(),
                SenderUsername = reader.ReadString(),
                Channel = (ChatChannel)reader.ReadUInt8(),
                Message = reader.ReadString()
            };
        }
    }
}
