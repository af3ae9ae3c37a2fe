/*
 * A payload-free request whose Serialize writes nothing, so only its packet id identifies it.
 */
namespace VelteTo.Network.Packets {
    public class BankInventoryDepositAllRequestPacket : NetworkPacket {
        public override byte PacketId => (byte)PacketType.BankInventoryDepositAllRequest;

        public override void Serialize(NetworkBufferWriter writer) {
            // EMPTY
        }
    }
}
