/*
 * Decodes a barter close notice holding one status byte; the cast to BarterCloseStatus accepts
 * unnamed values without raising an error.
 */
namespace VelteTo.Network.Packets {
    public class BarterClosePacket : NetworkPacket {
        public override byte PacketId => (byte)PacketType.BarterClose;

        public BarterCloseStatus Status { get; private set; }

        public override void Serialize(NetworkBufferWriter writer) {
        }

        public static BarterClosePacket Deserialize(NetworkBufferReader reader) {
            return new BarterClosePacket {
                Status = (BarterCloseStatus)reader.ReadUInt8(),
            };
        }
    }
}
