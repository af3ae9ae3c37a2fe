/*
 * Writes values into a NetworkBuffer's byte array in big-endian order, mirroring
 * NetworkBufferReader so the two formats match. It keeps its own cursor starting at zero. Nothing
 * here advances Buffer.Offset, so the number of bytes written is available only through this
 * writer's Offset.
 */
using System;
using System.Text;

namespace VelteTo.Network {
    public class NetworkBufferWriter {
        public NetworkBuffer Buffer { get; private set; }
        public int Offset { get; private set; }

        public NetworkBufferWriter(NetworkBuffer buffer) {
            Buffer = buffer;
            Offset = 0;
        }

        public void WriteUInt8(byte val) {
            Buffer.Data[Offset] = val;
            Offset += sizeof(byte);
        }

        public void WriteUInt16(ushort val) {
            // Example: 0x1234 comes out of GetBytes as 34 12 on a little-endian host and is
            // reversed to 12 34 before it is copied.
            byte[] bytes = BitConverter.GetBytes(val);
            if (BitConverter.IsLittleEndian) {
                Array.Reverse(bytes);
            }
            Array.Copy(bytes, 0, Buffer.Data, Offset, bytes.Length);
            Offset += bytes.Length;
        }

        public void WriteUInt32(uint val) {
            byte[] bytes = BitConverter.GetBytes(val);
            if (BitConverter.IsLittleEndian) {
                Array.Reverse(bytes);
            }
            Array.Copy(bytes, 0, Buffer.Data, Offset, bytes.Length);
            Offset += bytes.Length;
        }

        public void WriteUInt64(ulong val) {
            byte[] bytes = BitConverter.GetBytes(val);
            if (BitConverter.IsLittleEndian) {
                Array.Reverse(bytes);
            }
            Array.Copy(bytes, 0, Buffer.Data, Offset, bytes.Length);
            Offset += bytes.Length;
        }

        public void WriteInt64(long val) {
            byte[] bytes = BitConverter.GetBytes(val);
            if (BitConverter.IsLittleEndian) {
                Array.Reverse(bytes);
            }
            Array.Copy(bytes, 0, Buffer.Data, Offset, bytes.Length);
            Offset += bytes.Length;
        }

        public void WriteString(string val) {
            // The prefix is the UTF-8 byte count rather than val.Length, so multi-byte characters
            // are counted correctly; the 8-byte prefix goes out before the text bytes.
            int byteCount = Encoding.UTF8.GetByteCount(val);
            WriteUInt64((ulong)byteCount);
            // GetBytes encodes the whole string directly into Data at the cursor, and Offset then
            // moves forward by the byte count computed above.
            Encoding.UTF8.GetBytes(val, 0, val.Length, Buffer.Data, Offset);
            Offset += byteCount;
        }

        public void WriteFloat(float val) {
            byte[] bytes = BitConverter.GetBytes(val);
            if (BitConverter.IsLittleEndian) {
                Array.Reverse(bytes);
            }
            Array.Copy(bytes, 0, Buffer.Data, Offset, bytes.Length);
            Offset += bytes.Length;
        }
    }
}
