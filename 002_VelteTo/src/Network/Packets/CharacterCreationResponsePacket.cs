/*
 * Incoming result of a character creation request. It holds one status byte cast to
 * CharacterCreationResponseStatus, and the cast does not check that the byte names a defined
 * member.
 */
namespace VelteTo.Network.Packets
{
    public class CharacterCreationResponsePacket : NetworkPacket
    {
        public override byte PacketId => 49;

        public CharacterCreationResponseStatus Status { get; set; }

        public override void Serialize(NetworkBufferWriter writer)
        {
        }

        public static CharacterCreationResponsePacket Deserialize(NetworkBufferReader reader)
        {
            return new CharacterCreationResponsePacket
            {
                Status = (CharacterCreationResponseStatus)reader.ReadUInt8()
            };
        }
    }
}
