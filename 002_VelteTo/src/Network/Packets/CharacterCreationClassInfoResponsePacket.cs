/*
 * Incoming reply carrying two strings, a class title followed by its bonus text. Serialize writes
 * nothing.
 */
namespace VelteTo.Network.Packets
{
    public class CharacterCreationClassInfoResponsePacket : NetworkPacket
    {
        public override byte PacketId => 51;

        public string ClassTitle { get; set; }
        public string ClassBonuses { get; set; }

        public override void Serialize(NetworkBufferWriter writer)
        {
        }

        public static CharacterCreationClassInfoResponsePacket Deserialize(NetworkBufferReader reader)
        {
            // Object initializer assignments run top to bottom, so this order is the wire order.
            return new CharacterCreationClassInfoResponsePacket
            {
                ClassTitle = reader.ReadString(),
                ClassBonuses = reader.ReadString(),
            };
        }
    }
}
