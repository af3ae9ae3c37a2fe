/*
 * Incoming reply holding a single string of stat bonus text. Serialize writes nothing, and
 * Deserialize reads only that one string from the reader.
 */
namespace VelteTo.Network.Packets
{
    public class CharacterCreationStatInfoResponsePacket : NetworkPacket
    {
        public override byte PacketId => 53;

        public string StatBonuses { get; set; }

        public override void Serialize(NetworkBufferWriter writer)
        {
        }

        public static CharacterCreationStatInfoResponsePacket Deserialize(NetworkBufferReader reader)
        {
            return new CharacterCreationStatInfoResponsePacket
            {
                StatBonuses = reader.ReadString(),
            };
        }
    }
}
