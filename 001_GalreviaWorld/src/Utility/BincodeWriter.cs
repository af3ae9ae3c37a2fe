/*
 * Appends values to a caller-supplied byte list in the big-endian layout BincodeReader reads back.
 * Offset counts only the bytes this writer has added. It starts at 0 even when the list already
 * holds data, so in that case it is not an index into the list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Galrevia.World.Utility {
    public class BincodeWriter {
        public BincodeWriter(List<byte> buffer) {
            Buffer = buffer;
            Offset = 0;
        }

        // Backing structures
        public List<byte> Buffer { get; private set; }
        public int Offset { get; private set; }

        public void WriteUInt8(byte val) {
            Buffer.Add(val);
            Offset += 1;
        }

        public void WriteUInt16(ushort val) {
            var bytes = BitConverter.GetBytes(val);
            // GetBytes uses host order; reversing on little-endian hosts puts the most significant
            // byte first, so 258 as a UInt32 becomes 00 00 01 02.
            if (BitConverter.IsLittleEndian) {
                Array.Reverse(bytes);
            }

            Buffer.AddRange(bytes);
            Offset += bytes.Length;
        }

        public void WriteUInt32(uint val) {
            var bytes = BitConverter.GetBytes(val);
            if (BitConverter.IsLittleEndian) {
                Array.Reverse(bytes);
            }

            Buffer.AddRange(bytes);
            Offset += bytes.Length;
        }

        public void WriteUInt64(ulong val) {
            var bytes = BitConverter.GetBytes(val);
            if (BitConverter.IsLittleEndian) {
                Array.Reverse(bytes);
            }

            Buffer.AddRange(bytes);
            Offset += bytes.Length;
        }

        public void WriteInt32(int val) {
            var bytes = BitConverter.GetBytes(val);
            if (BitConverter.IsLittleEndian) {
                Array.Reverse(bytes);
            }

            Buffer.AddRange(bytes);
            Offset += bytes.Length;
        }

        public void WriteInt64(long val) {
            var bytes = BitConverter.GetBytes(val);
            if (BitConverter.IsLittleEndian) {
                Array.Reverse(bytes);
            }

            Buffer.AddRange(bytes);
            Offset += bytes.Length;
        }

        public void WriteBool(bool val) {
            // true is stored as 1 and false as 0; the reader accepts any non-zero byte as true.
            Buffer.Add(val ? (byte)1 : (byte)0);
            Offset += 1;
        }

        public void WriteString(string val) {
            var bytes = Encoding.UTF8.GetBytes(val);
            // The prefix counts bytes, not characters, so multi-byte UTF-8 text reads back with
            // the right length; an empty string writes only the eight length bytes, all zero.
            WriteUInt64((ulong)bytes.Length);

            Buffer.AddRange(bytes);
            Offset += bytes.Length;
        }

        public void WriteFloat(float val) {
            var bytes = BitConverter.GetBytes(val);
            if (BitConverter.IsLittleEndian) {
                Array.Reverse(bytes);
            }

            Buffer.AddRange(bytes);
            Offset += bytes.Length;
        }
    }
}
