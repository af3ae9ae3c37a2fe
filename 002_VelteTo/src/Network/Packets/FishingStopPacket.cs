/*
 * Incoming end of fishing for one fisher, named by 64-bit network id. Unlike FishingStartPacket,
 * it names no fishing node.
 */
namespace VelteTo.Network.Packets
{
    public class FishingStopPacket : NetworkPacket
    {
        public override byte PacketId => 55;

        public ulong FisherEntNetId { get; set; }

        public override void Serialize(NetworkBufferWriter writer)
        {
        }

        public static FishingStopPacket Deserialize(NetworkBufferReader reader)
        {
            return new FishingStopPacket
            {
                FisherEntNetId = reader.ReadUInt64()
            };
        }
    }
}
