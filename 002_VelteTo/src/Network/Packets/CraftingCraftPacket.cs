namespace VelteTo.Network.Packets
{
    public class CraftingCraftPacket : NetworkPacket
    {
        public override byte PacketId => 77;

        public byte Status { get; set; }

        public static CraftingCraftPacket Deserialize(NetworkBufferReader reader)
        {
            return new CraftingCraftPacket
            {
                Status = reader.ReadUInt8(),
            };
        }
    }
}
