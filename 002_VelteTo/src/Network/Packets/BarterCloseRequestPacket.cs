/*
 * Sends a barter status as one byte, the enum value cast down to byte.
 */
namespace VelteTo.Network.Packets {
    public class BarterCloseRequestPacket : NetworkPacket {
        public override byte PacketId => (byte)PacketType.BarterCloseRequest;

        public BarterStatus Status { get; set; }

        public override void Serialize(NetworkBufferWriter writer) {
            writer.WriteUInt8((byte)Status);
        }
    }
}
