/*
 * Decodes a barter item move: two 4-byte coin offers, a one-byte source area, then a counted list
 * of moves.
 */
using System.Collections.Generic;

namespace VelteTo.Network.Packets {
    public class BarterMoveItemPacket : NetworkPacket {
        public override byte PacketId => (byte)PacketType.BarterMoveItem;

        public uint NewShopperCoinOffer { get; private set; }
        public uint NewShopCoinOffer { get; private set; }
        public BarterInventoryItemArea SrcArea { get; private set; }
        public List<(byte srcIndex, byte tgtIndex, uint quantity)> Moved { get; private set; }

        public override void Serialize(NetworkBufferWriter writer) {
        }

        public static BarterMoveItemPacket Deserialize(NetworkBufferReader reader) {
            // The values are read into locals in wire order before the packet is built, because
            // the area byte and the list both follow the offers.
            uint newShopperCoinOffer = reader.ReadUInt32();
            uint newShopCoinOffer = reader.ReadUInt32();
            var area = (BarterInventoryItemArea)reader.ReadUInt8();

            ulong movedCount = reader.ReadUInt64();
            var moved = new List<(byte srcIndex, byte tgtIndex, uint quantity)>();
            for (ulong i = 0; i < movedCount; ++i) {
                // Each move is a source index, a target index and a quantity, 6 bytes in all;
                // tuple elements evaluate left to right.
                moved.Add((reader.ReadUInt8(), reader.ReadUInt8(), reader.ReadUInt32()));
            }

            return new BarterMoveItemPacket {
                NewShopperCoinOffer = newShopperCoinOffer,
                NewShopCoinOffer = newShopCoinOffer,
                SrcArea = area,
                Moved = moved,
            };
        }
    }
}
