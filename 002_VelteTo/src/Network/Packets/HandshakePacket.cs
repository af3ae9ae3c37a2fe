/*
 * Opening client message carrying version numbers under id 0. Serialize writes a 16-bit protocol
 * version, a 32-bit world version, and two 64-bit cache versions for items and enchantments, in
 * that order.
 */
using System.Security.Cryptography;

namespace VelteTo.Network.Packets
{
    public class HandshakePacket : NetworkPacket
    {
        public override byte PacketId => 0x00;

        public ushort ProtocolVersion { get; set; }
        public uint WorldVersion { get; set; }
        public ulong ItemCacheVersion { get; set; }
        public ulong EnchantmentCacheVersion { get; set; }

        public override void Serialize(NetworkBufferWriter writer)
        {
            writer.WriteUInt16(ProtocolVersion);
            writer.WriteUInt32(WorldVersion);
            writer.WriteUInt64(ItemCacheVersion);
            writer.WriteUInt64(EnchantmentCacheVersion);
        }
    }
}
