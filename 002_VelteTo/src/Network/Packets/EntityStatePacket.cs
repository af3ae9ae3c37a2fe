/*
 * Incoming state change for one entity. The 64-bit network entity id is read first;
 * EntityState.Deserialize then reads the rest and supplies the state id paired with the state
 * object.
 */
namespace VelteTo.Network.Packets
{
    public class EntityStatePacket : NetworkPacket
    {
        public override byte PacketId => 27;

        public ulong NetworkEntityId { get; set; }
        public (uint stateId, EntityState state) State { get; private set; }

        public override void Serialize(NetworkBufferWriter writer)
        {
        }

        public static EntityStatePacket Deserialize(NetworkBufferReader reader)
        {
            return new EntityStatePacket
            {
                NetworkEntityId = reader.ReadUInt64(),
                State = EntityState.Deserialize(reader)
            };
        }
    }
}
