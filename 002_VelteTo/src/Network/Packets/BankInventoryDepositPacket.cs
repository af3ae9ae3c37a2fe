/*
 * Decodes a list of deposit records, each holding a source inventory slot, a bank slot and a
 * 4-byte quantity.
 */
using System.Collections.Generic;

namespace VelteTo.Network.Packets {
    public class BankInventoryDepositPacket : NetworkPacket {
        public override byte PacketId => (byte)PacketType.BankInventoryDeposit;

        public List<(byte srcInventorySlot, byte bankSlot, uint quantity)> Deposited { get; private set; }

        public override void Serialize(NetworkBufferWriter writer) {
        }

        public static BankInventoryDepositPacket Deserialize(NetworkBufferReader reader) {
            // [packetId:1][dcount:8]{srcInventorySlot:1,bankSlot:1,quantityDeposited:4}*dcount
            ulong dCount = reader.ReadUInt64();
            var deposits = new List<(byte srcInventorySlot, byte bankSlot, uint quantity)>();
            for (ulong i = 0; i < dCount; ++i) {
                // Tuple elements evaluate left to right, so the reads follow wire order; for
                // example, a dcount of 2 means 8 + 2×6 = 20 bytes after the id.
                deposits.Add((reader.ReadUInt8(), reader.ReadUInt8(), reader.ReadUInt32()));
            }

            return new BankInventoryDepositPacket {
                Deposited = deposits,
            };
        }
    }
}
