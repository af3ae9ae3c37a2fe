/*
 * Requests that the bank close; Serialize adds no payload after the packet id.
 */
namespace VelteTo.Network.Packets {
    public class BankInventoryCloseRequestPacket : NetworkPacket {
        public override byte PacketId => (byte)PacketType.BankInventoryCloseRequest;

        public override void Serialize(NetworkBufferWriter writer) {
            // EMPTY
        }
    }
}
