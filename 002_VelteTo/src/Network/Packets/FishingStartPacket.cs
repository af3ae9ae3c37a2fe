/*
 * Incoming start of fishing. Deserialize reads the fishing node's and the fisher's 64-bit network
 * ids, then the bobber's X and Z positions as floats, in initializer order. No Y coordinate is
 * read.
 */
namespace VelteTo.Network.Packets
{
    public class FishingStartPacket : NetworkPacket
    {
        public override byte PacketId => 54;

        public ulong FishNodeEntNetId { get; set; }
        public ulong FisherEntNetId { get; set; }
        public float BobberPositionX { get; set; }
        public float BobberPositionZ { get; set; }

        public override void Serialize(NetworkBufferWriter writer)
        {
        }

        public static FishingStartPacket Deserialize(NetworkBufferReader reader)
        {
            return new FishingStartPacket
            {
                FishNodeEntNetId = reader.ReadUInt64(),
                FisherEntNetId = reader.ReadUInt64(),
                BobberPositionX = reader.ReadFloat(),
                BobberPositionZ = reader.ReadFloat()
            };
        }
    }
}
