/*
 * Decodes a withdrawal result as a one-byte bank slot and a 4-byte quantity; the initializer order
 * is the wire order.
 */
namespace VelteTo.Network.Packets {
    public class BankInventoryWithdrawPacket : NetworkPacket {
        public override byte PacketId => (byte)PacketType.BankInventoryWithdraw;

        public byte SrcBankSlot { get; set; }
        public uint Quantity { get; set; }

        public override void Serialize(NetworkBufferWriter writer) {
        }

        public static BankInventoryWithdrawPacket Deserialize(NetworkBufferReader reader) {
            return new BankInventoryWithdrawPacket {
                SrcBankSlot = reader.ReadUInt8(),
                Quantity = reader.ReadUInt32(),
            };
        }
    }
}
