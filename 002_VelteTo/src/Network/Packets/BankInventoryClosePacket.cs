/*
 * Signals that the bank inventory closed; it has no fields, so Deserialize consumes no bytes and
 * returns an empty instance.
 */
namespace VelteTo.Network.Packets {
    public class BankInventoryClosePacket : NetworkPacket {
        public override byte PacketId => (byte)PacketType.BankInventoryClose;

        public override void Serialize(NetworkBufferWriter writer) {
        }

        public static BankInventoryClosePacket Deserialize(NetworkBufferReader reader) {
            return new BankInventoryClosePacket();
        }
    }
}
