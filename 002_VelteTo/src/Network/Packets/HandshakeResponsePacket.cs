/*
 * Incoming handshake reply that shares id 0 with HandshakePacket. Deserialize reads a status byte
 * cast to HandshakeResponseStatus, a 32-bit player count, then two strings, the encryption key
 * followed by the latest news text. Serialize writes nothing.
 */
using System.Security.Cryptography;
using UnityEngine;

namespace VelteTo.Network.Packets
{
    public class HandshakeResponsePacket : NetworkPacket
    {
        public override byte PacketId => 0x00;

        public HandshakeResponseStatus Status { get; set; }
        public uint PlayerCount { get; set; }
        public string EncryptionKey { get; set; }
        public string LatestNews { get; set; }

        public override void Serialize(NetworkBufferWriter writer)
        {
        }

        public static HandshakeResponsePacket Deserialize(NetworkBufferReader reader)
        {
            return new HandshakeResponsePacket
            {
                Status = (HandshakeResponseStatus)reader.ReadUInt8(),
                PlayerCount = reader.ReadUInt32(),
                EncryptionKey = reader.ReadString(),
                LatestNews = reader.ReadString()
            };
        }
    }
}
