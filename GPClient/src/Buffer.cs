/*
 * Holds a byte array allocated once at construction, tagged with an index.
 */
using System;

namespace GPClient {
    class Buffer {
        public byte[] Data;
        public int Count;
        public int Index;
        public long Position;

        /// <summary>
        /// Count and Position start at zero.
        /// </summary>
        public Buffer(int index, int size) {
            Index = index;
            Data = new byte[size];
        }
    }
}
