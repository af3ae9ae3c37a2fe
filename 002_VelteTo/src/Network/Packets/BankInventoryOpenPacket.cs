/*
 * Decodes the bank contents: a counted list of item records followed by one bank size byte.
 */
using System.Collections.Generic;

namespace VelteTo.Network.Packets {
    public class BankInventoryOpenPacket : NetworkPacket {
        public override byte PacketId => (byte)PacketType.BankInventoryOpen;

        public List<(byte bankIndex, long resourceId, uint quantity, string otherItemPropertyBag)> Items { get; set; }
        public byte BankSize { get; set; }

        public override void Serialize(NetworkBufferWriter writer) {
        }

        public static BankInventoryOpenPacket Deserialize(NetworkBufferReader reader) {
            // [packetId:1][bankItemsCount:8]{BankIndex:1,ResId:8,Quantity:4,BagLen:8,BagData:N}[bankSize:1]
            ulong bankCount = reader.ReadUInt64();
            var items = new List<(byte bankIndex, long resourceId, uint quantity, string otherItemPropertyBag)>();
            for (ulong i = 0; i < bankCount; ++i) {
                // Tuple elements are read left to right; for example, one item with the bag "{}"
                // takes 1+8+4+8+2 = 23 bytes.
                items.Add((reader.ReadUInt8(), reader.ReadInt64(), reader.ReadUInt32(), reader.ReadString()));
            }

            // BankSize comes after the item list, so it can only be read after the loop.
            byte bankSize = reader.ReadUInt8();
            return new BankInventoryOpenPacket {
                Items = items,
                BankSize = bankSize,
            };
        }
    }
}
