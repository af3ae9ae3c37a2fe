/*
 * Sends the four class point values chosen during character creation, one byte each, in artisan,
 * explorer, warrior, ascetic order. CharacterCreationRequestPacket writes the same four bytes in
 * the same order, right after its name.
 */
namespace VelteTo.Network.Packets
{
    public class CharacterCreationClassInfoRequestPacket : NetworkPacket
    {
        public override byte PacketId => 50;

        public byte ClassArtisan { get; set; }
        public byte ClassExplorer { get; set; }
        public byte ClassWarrior { get; set; }
        public byte ClassAscetic { get; set; }

        public override void Serialize(NetworkBufferWriter writer)
        {
            writer.WriteUInt8(ClassArtisan);
            writer.WriteUInt8(ClassExplorer);
            writer.WriteUInt8(ClassWarrior);
            writer.WriteUInt8(ClassAscetic);
        }
    }
}
