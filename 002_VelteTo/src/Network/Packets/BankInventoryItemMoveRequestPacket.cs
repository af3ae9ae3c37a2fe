/*
 * Encodes a move within the bank as two one-byte slot indices, source first; the write order here
 * is the order in the layout comment.
 */
namespace VelteTo.Network.Packets {
    public class BankInventoryItemMoveRequestPacket : NetworkPacket {
        public override byte PacketId => (byte)PacketType.BankInventoryItemMoveRequest;

        public byte SourceItemSlot { get; set; }
        public byte TargetItemSlot { get; set; }

        public override void Serialize(NetworkBufferWriter writer) {
            // [packetId:1][srcBankIndex:1][tgtBankIndex:1]
            writer.WriteUInt8(SourceItemSlot);
            writer.WriteUInt8(TargetItemSlot);
        }
    }
}
