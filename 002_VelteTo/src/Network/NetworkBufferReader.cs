/*
 * Reads big-endian values in sequence from a NetworkBuffer's byte array. Its cursor starts at zero
 * and is separate from the buffer's own Offset. Each multi-byte read takes the bytes in host order
 * and, on little-endian machines, reverses them, so the first wire byte becomes the most
 * significant. Strings are a 64-bit byte length followed by UTF-8 bytes.
 */
using System;
using System.IO;
using System.Text;

namespace VelteTo.Network {
    public class NetworkBufferReader {
        public NetworkBuffer Buffer { get; private set; }
        public int Offset { get; private set; }

        public NetworkBufferReader(NetworkBuffer buffer) {
            Buffer = buffer;
            Offset = 0;
        }

        public int ReadInt32() {
            // Example: the bytes 00 00 01 2C read as 0x2C010000 on a little-endian host; reversing
            // them gives 300.
            int val = BitConverter.ToInt32(Buffer.Data, Offset);
            if (BitConverter.IsLittleEndian) {
                byte[] bytes = BitConverter.GetBytes(val);
                Array.Reverse(bytes);
                val = BitConverter.ToInt32(bytes, 0);
            }
            Offset += sizeof(int);
            return val;
        }

        public byte ReadUInt8() {
            // A single byte needs no byte-order handling.
            byte val = Buffer.Data[Offset];
            Offset += sizeof(byte);
            return val;
        }

        public ushort ReadUInt16() {
            ushort val = BitConverter.ToUInt16(Buffer.Data, Offset);
            if (BitConverter.IsLittleEndian) {
                byte[] bytes = BitConverter.GetBytes(val);
                Array.Reverse(bytes);
                val = BitConverter.ToUInt16(bytes, 0);
            }
            Offset += sizeof(ushort);
            return val;
        }

        public uint ReadUInt32() {
            uint val = BitConverter.ToUInt32(Buffer.Data, Offset);
            if (BitConverter.IsLittleEndian) {
                byte[] bytes = BitConverter.GetBytes(val);
                Array.Reverse(bytes);
                val = BitConverter.ToUInt32(bytes, 0);
            }
            Offset += sizeof(uint);
            return val;
        }

        public ulong ReadUInt64() {
            ulong val = BitConverter.ToUInt64(Buffer.Data, Offset);
            if (BitConverter.IsLittleEndian) {
                byte[] bytes = BitConverter.GetBytes(val);
                Array.Reverse(bytes);
                val = BitConverter.ToUInt64(bytes, 0);
            }
            Offset += sizeof(ulong);
            return val;
        }

        public long ReadInt64() {
            long val = BitConverter.ToInt64(Buffer.Data, Offset);
            if (BitConverter.IsLittleEndian) {
                byte[] bytes = BitConverter.GetBytes(val);
                Array.Reverse(bytes);
                val = BitConverter.ToInt64(bytes, 0);
            }
            Offset += sizeof(long);
            return val;
        }

        public string ReadString() {
            // The length counts bytes, not characters, so "é" arrives with length 2; a length of 0
            // yields an empty string.
            int len = (int)ReadUInt64();

            string str;
            using (var memStream = new MemoryStream(Buffer.Data, Offset, len)) {
                // ToArray copies just the len bytes starting at Offset, and those bytes are
                // decoded as UTF-8.
                str = Encoding.UTF8.GetString(memStream.ToArray());
            }
            Offset += len;
            return str;
        }

        public float ReadFloat() {
            // Floats are reversed as raw bytes too, so the four wire bytes are IEEE 754 single
            // precision with the most significant byte first.
            float val = BitConverter.ToSingle(Buffer.Data, Offset);
            if (BitConverter.IsLittleEndian) {
                byte[] bytes = BitConverter.GetBytes(val);
                Array.Reverse(bytes);
                val = BitConverter.ToSingle(bytes, 0);
            }
            Offset += sizeof(float);
            return val;
        }

        public bool ReadBool() {
            // Any non-zero byte reads as true.
            byte val = Buffer.Data[Offset];
            Offset += sizeof(byte);
            return val != 0;
        }
    }
}
