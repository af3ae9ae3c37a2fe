/*
 * A fixed 256 KiB byte store whose Offset marks how many leading bytes hold data. RemovePacket
 * drops a handled prefix and shifts the remaining bytes down, for example Offset 100 minus 40
 * leaves 60.
 */
using System;

namespace VelteTo.Network {
    public class NetworkBuffer {
        public const int MaxSize = 0x40000; // 256 KiB
        public byte[] Data { get; private set; }
        public int Offset { get; set; }

        public int SizeRemaining => MaxSize - Offset;

        public NetworkBuffer() {
            Data = new byte[MaxSize];
            Offset = 0;
        }

        public void RemovePacket(int size) {
            Array.Copy(Data, size, Data, 0, Offset - size);
            Offset -= size;
        }
    }
}
