/*
 * Carries one animator boolean change for an entity. Deserialize reads the 8-byte entity id, a
 * length-prefixed parameter name, then a one-byte flag, in that order.
 */
namespace VelteTo.Network.Packets {
    public class AnimatorSetBoolPacket : NetworkPacket {
        public override byte PacketId => (byte)PacketType.AnimatorSetBool;

        public ulong EntNetId { get; set; }
        public string BoolId { get; set; }
        public bool BoolValue { get; set; }

        public override void Serialize(NetworkBufferWriter writer) {
        }

        public static AnimatorSetBoolPacket Deserialize(NetworkBufferReader reader) {
            return new AnimatorSetBoolPacket {
                EntNetId = reader.ReadUInt64(),
                BoolId = reader.ReadString(),
                BoolValue = reader.ReadBool(),
            };
        }
    }
}
