/*
 * Encodes a withdrawal request in the same shape as the withdrawal result: a one-byte bank slot,
 * then a 4-byte quantity.
 */
namespace VelteTo.Network.Packets {
    public class BankInventoryWithdrawRequestPacket : NetworkPacket {
        public override byte PacketId => (byte)PacketType.BankInventoryWithdrawRequest;

        public byte SrcBankSlot { get; set; }
        public uint Quantity { get; set; }

        public override void Serialize(NetworkBufferWriter writer) {
            // [packetId:1][srcBankIndex:1][quantity:4]
            writer.WriteUInt8(SrcBankSlot);
            writer.WriteUInt32(Quantity);
        }
    }
}
