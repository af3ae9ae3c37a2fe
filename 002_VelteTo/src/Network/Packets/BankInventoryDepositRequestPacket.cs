/*
 * Encodes a single deposit request as a one-byte inventory slot followed by a big-endian 4-byte
 * quantity, 5 payload bytes in all.
 */
namespace VelteTo.Network.Packets {
    public class BankInventoryDepositRequestPacket : NetworkPacket {
        public override byte PacketId => (byte)PacketType.BankInventoryDepositRequest;

        public byte SrcInventorySlot { get; set; }
        public uint Quantity { get; set; }

        public override void Serialize(NetworkBufferWriter writer) {
            // [packetId:1][srcInventorySlot:1][quantity:4]
            writer.WriteUInt8(SrcInventorySlot);
            writer.WriteUInt32(Quantity);
        }
    }
}
