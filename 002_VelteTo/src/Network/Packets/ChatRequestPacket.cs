/*
 * Sends one chat message string under the id 5 that ChatPacket also uses.
 */
namespace VelteTo.Network.Packets
{
    public class ChatRequestPacket : NetworkPacket
    {
        public override byte PacketId => 5;

        public string Message { get; set; }

        public override void Serialize(NetworkBufferWriter writer)
        {
            writer.WriteString(Message);
        }
    }
}
