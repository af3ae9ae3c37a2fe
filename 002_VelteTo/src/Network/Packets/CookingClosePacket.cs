namespace VelteTo.Network.Packets
{
    public class CookingClosePacket : NetworkPacket
    {
        public override byte PacketId => 32;

        public static CookingClosePacket Deserialize(NetworkBufferReader reader)
        {
            return new CookingClosePacket();
        }
    }
}
