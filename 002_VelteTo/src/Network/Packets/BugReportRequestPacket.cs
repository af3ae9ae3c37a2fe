/*
 * Carries a free-text bug report to the server as a single string under packet id 78.
 */
namespace VelteTo.Network.Packets
{
    public class BugReportRequestPacket : NetworkPacket
    {
        public override byte PacketId => 78;

        public string Message { get; set; }

        public override void Serialize(NetworkBufferWriter writer)
        {
            writer.WriteString(Message);
        }
    }
}
