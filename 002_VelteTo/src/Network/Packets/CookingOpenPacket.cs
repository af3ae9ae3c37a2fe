/*
 * Incoming opening of a cooking station. Deserialize reads the station's 64-bit network entity id,
 * the cookware and ingredient slot counts as single bytes, then a byte cast to Skill. Because the
 * slot counts are bytes, each lies between 0 and 255.
 */
namespace VelteTo.Network.Packets
{
    public class CookingOpenPacket : NetworkPacket
    {
        public override byte PacketId => 30;

        public ulong StationEntNetId { get; set; }
        public byte CookwareSlots { get; set; }
        public byte IngredientSlots { get; set; }
        public Skill Skill { get; set; }

        public override void Serialize(NetworkBufferWriter writer)
        {
        }

        public static CookingOpenPacket Deserialize(NetworkBufferReader reader)
        {
            return new CookingOpenPacket
            {
                StationEntNetId = reader.ReadUInt64(),
                CookwareSlots = reader.ReadUInt8(),
                IngredientSlots = reader.ReadUInt8(),
                Skill = (Skill)reader.ReadUInt8(),
            };
        }
    }
}
