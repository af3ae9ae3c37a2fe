/*
 * Describes one attack result between two entities, decoded as two 8-byte ids, two 4-byte damage
 * values, then two flag bytes.
 */
namespace VelteTo.Network.Packets {
    public class AttackPacket : NetworkPacket {
        public override byte PacketId => (byte)PacketType.Attack;

        public ulong SrcEntId { get; set; }
        public ulong TargetEntId { get; set; }
        public uint Dmg { get; set; }
        public uint DmgBlocked { get; set; }
        public bool DidDodge { get; set; }
        public bool DidMiss { get; set; }

        public override void Serialize(NetworkBufferWriter writer) {
        }

        public static AttackPacket Deserialize(NetworkBufferReader reader) {
            return new AttackPacket {
                SrcEntId = reader.ReadUInt64(),
                TargetEntId = reader.ReadUInt64(),
                Dmg = reader.ReadUInt32(),
                DmgBlocked = reader.ReadUInt32(),
                DidDodge = reader.ReadUInt8() == 1,
                DidMiss = reader.ReadUInt8() == 1,
            };
        }
    }
}
