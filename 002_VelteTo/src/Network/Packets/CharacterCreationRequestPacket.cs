/*
 * Sends a complete new-character choice as one name string followed by seventeen single-byte
 * values. The bytes are four class points, four stats, then nine appearance fields from hair to
 * height.
 */
namespace VelteTo.Network.Packets
{
    public class CharacterCreationRequestPacket : NetworkPacket
    {
        public override byte PacketId => 48;

        public string Name { get; set; }
        public byte ClassArtisan { get; set; }
        public byte ClassExplorer { get; set; }
        public byte ClassWarrior { get; set; }
        public byte ClassAscetic { get; set; }
        public byte StatStamina { get; set; }
        public byte StatStrength { get; set; }
        public byte StatSmarts { get; set; }
        public byte StatSpeed { get; set; }
        public byte Hair { get; set; }
        public byte HairColor { get; set; }
        public byte FacialHair { get; set; }
        public byte FacialHairColor { get; set; }
        public byte SkinColor { get; set; }
        public byte ShirtColor { get; set; }
        public byte PantsColor { get; set; }
        public byte Bulk { get; set; }
        public byte Height { get; set; }

        /// <summary>
        /// The write order is the wire layout. Reordering or inserting a field shifts every later
        /// byte the server reads; for example, swapping Bulk and Height sends each value in the
        /// other's position.
        /// </summary>
        public override void Serialize(NetworkBufferWriter writer)
        {
            writer.WriteString(Name);
            writer.WriteUInt8(ClassArtisan);
            writer.WriteUInt8(ClassExplorer);
            writer.WriteUInt8(ClassWarrior);
            writer.WriteUInt8(ClassAscetic);
            // The stats follow the class bytes in the same stamina, strength, smarts, speed order
            // that CharacterCreationStatInfoRequestPacket uses.
            writer.WriteUInt8(StatStamina);
            writer.WriteUInt8(StatStrength);
            writer.WriteUInt8(StatSmarts);
            writer.WriteUInt8(StatSpeed);
            writer.WriteUInt8(Hair);
            writer.WriteUInt8(HairColor);
            writer.WriteUInt8(FacialHair);
            writer.WriteUInt8(FacialHairColor);
            writer.WriteUInt8(SkinColor);
            writer.WriteUInt8(ShirtColor);
            writer.WriteUInt8(PantsColor);
            writer.WriteUInt8(Bulk);
            writer.WriteUInt8(Height);
        }
    }
}
