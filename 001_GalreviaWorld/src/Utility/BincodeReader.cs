/*
 * Reads values in sequence from a byte array, moving Offset past each value, in the layout
 * BincodeWriter produces. Multi-byte numbers are big-endian, and strings are an 8-byte byte count
 * followed by UTF-8 bytes. Values must be read in the same order and with the same types they were
 * written in, because nothing in the buffer marks types or boundaries.
 */
using System;
using System.IO;
using System.Text;

namespace Galrevia.World.Utility {
    public class BincodeReader {
        public BincodeReader(byte[] buffer) {
            Buffer = buffer;
            Offset = 0;
        }

        // Backing structures
        public byte[] Buffer { get; private set; }
        public int Offset { get; private set; }

        public int ReadInt32() {
            // BitConverter reads in host byte order; on little-endian hosts the bytes are
            // reversed, so the buffer is treated as big-endian: 00 00 01 02 reads as 258.
            var value = BitConverter.ToInt32(Buffer, Offset);
            if (BitConverter.IsLittleEndian) {
                var bytes = BitConverter.GetBytes(value);
                Array.Reverse(bytes);
                value = BitConverter.ToInt32(bytes, 0);
            }

            Offset += 4;
            return value;
        }

        public long ReadInt64() {
            var value = BitConverter.ToInt64(Buffer, Offset);
            if (BitConverter.IsLittleEndian) {
                var bytes = BitConverter.GetBytes(value);
                Array.Reverse(bytes);
                value = BitConverter.ToInt64(bytes, 0);
            }

            Offset += 8;
            return value;
        }

        public byte ReadUInt8() {
            // A single byte needs no reordering.
            var value = Buffer[Offset];
            Offset += 1;
            return value;
        }

        public ushort ReadUInt16() {
            var value = BitConverter.ToUInt16(Buffer, Offset);
            if (BitConverter.IsLittleEndian) {
                var bytes = BitConverter.GetBytes(value);
                Array.Reverse(bytes);
                value = BitConverter.ToUInt16(bytes, 0);
            }

            Offset += 2;
            return value;
        }

        public uint ReadUInt32() {
            var value = BitConverter.ToUInt32(Buffer, Offset);
            if (BitConverter.IsLittleEndian) {
                var bytes = BitConverter.GetBytes(value);
                Array.Reverse(bytes);
                value = BitConverter.ToUInt32(bytes, 0);
            }

            Offset += 4;
            return value;
        }

        public ulong ReadUInt64() {
            var value = BitConverter.ToUInt64(Buffer, Offset);
            if (BitConverter.IsLittleEndian) {
                var bytes = BitConverter.GetBytes(value);
                Array.Reverse(bytes);
                value = BitConverter.ToUInt64(bytes, 0);
            }

            Offset += 8;
            return value;
        }

        public string ReadString() {
            // The length prefix is read as a UInt64 and cast to int. Example: eight bytes ending
            // in 03, then the bytes of "abc", read as "abc" and move Offset 11 bytes in total.
            var length = (int)ReadUInt64();
            string output = null;
            // The stream covers only the string's bytes, and ToArray copies them out for decoding.
            using (var stream = new MemoryStream(Buffer, Offset, length)) {
                output = Encoding.UTF8.GetString(stream.ToArray());
            }

            Offset += length;
            return output;
        }

        public float ReadFloat()
        {
            var value = BitConverter.ToSingle(Buffer, Offset);
            if (BitConverter.IsLittleEndian) {
                var bytes = BitConverter.GetBytes(value);
                Array.Reverse(bytes);
                value = BitConverter.ToSingle(bytes, 0);
            }

            Offset += 4;
            return value;
        }

        public bool ReadBool() {
            var value = Buffer[Offset];
            Offset += 1;
            // Any non-zero byte reads as true.
            return value != 0;
        }
    }
}
