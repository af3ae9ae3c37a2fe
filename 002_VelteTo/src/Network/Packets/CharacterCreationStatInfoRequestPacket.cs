/*
 * Sends the four stat values picked during character creation, one byte each, in stamina,
 * strength, smarts, speed order. This matches the stat block of CharacterCreationRequestPacket.
 */
namespace VelteTo.Network.Packets
{
    public class CharacterCreationStatInfoRequestPacket : NetworkPacket
    {
        public override byte PacketId => 52;

        public byte StatStamina { get; set; }
        public byte StatStrength { get; set; }
        public byte StatSmarts { get; set; }
        public byte StatSpeed { get; set; }

        public override void Serialize(NetworkBufferWriter writer)
        {
            writer.WriteUInt8(StatStamina);
            writer.WriteUInt8(StatStrength);
            writer.WriteUInt8(StatSmarts);
            writer.WriteUInt8(StatSpeed);
        }
    }
}
