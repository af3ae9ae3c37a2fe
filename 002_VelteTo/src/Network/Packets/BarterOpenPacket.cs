/*
 * Decodes the message that opens a barter window: two count-prefixed lists, then two flags and the
 * shop name. Serialize writes nothing. The static Deserialize builds both lists in locals and
 * fills the private setters through the object initializer.
 */
using System.Collections.Generic;

namespace VelteTo.Network.Packets
{
    public class BarterOpenPacket : NetworkPacket
    {
        public override byte PacketId => 43;

        public List<(byte slot, uint value)> InventoryValues { get; private set; }
        public List<(long itemResId, uint price, uint qty)> ShopItems { get; private set; }
        public bool BuysItems { get; private set; }
        public bool SellsItems { get; private set; }
        public string ShopName { get; private set; }

        public override void Serialize(NetworkBufferWriter writer)
        {
        }

        public static BarterOpenPacket Deserialize(NetworkBufferReader reader)
        {
            List<(byte, uint)> inventoryValues = new List<(byte, uint)>();
            // Each list is preceded by a 64-bit count. A count of 0 yields an empty list rather
            // than null. A count of 2 means two slot/value pairs follow.
            var numItems = reader.ReadUInt64();
            for (ulong i = 0; i < numItems; i++)
            {
                var slot = reader.ReadUInt8();
                var value = reader.ReadUInt32();
                inventoryValues.Add((slot, value));
            }

            List<(long, uint, uint)> shopItems = new List<(long, uint, uint)>();
            // numItems is reused for the second list's count. That count is read only after every
            // slot/value pair of the first list has been consumed.
            numItems = reader.ReadUInt64();
            for (ulong i = 0; i < numItems; i++)
            {
                var resId = reader.ReadInt64();
                var price = reader.ReadUInt32();
                var qty = reader.ReadUInt32();
                shopItems.Add((resId, price, qty));
            }

            var buysItems = reader.ReadBool();
            var sellsItems = reader.ReadBool();
            var shopName = reader.ReadString();

            return new BarterOpenPacket()
            {
                InventoryValues = inventoryValues,
                ShopItems = shopItems,
                BuysItems = buysItems,
                SellsItems = sellsItems,
                ShopName = shopName
            };
        }
    }
}
