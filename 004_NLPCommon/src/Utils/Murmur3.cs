/*
 * Turns a string into a signed 32-bit hash. Null counts as empty, the UTF-8 bytes are mixed four
 * at a time, then the leftover bytes and the length, and a final avalanche spreads the bits.
 */
using System.Text;

namespace NMT.Common.Utils
{
    /// <summary>
    /// MurmurHash3 (x86, 32 bit) of the UTF-8 bytes of a string.
    /// </summary>
    public static class Murmur3
    {
        private const uint Seed = 0;

        public static int Hash(string text)
        {
            var data = Encoding.UTF8.GetBytes(text ?? "");
            const uint c1 = 0xcc9e2d51;
            const uint c2 = 0x1b873593;
            uint h = Seed;
            // Blocks are read little-endian. For example, 10 bytes give 2 blocks and 2 leftover
            // bytes.
            int blocks = data.Length / 4;

            for (int i = 0; i < blocks; i++)
            {
                uint k = (uint)(data[i * 4] | data[i * 4 + 1] << 8 | data[i * 4 + 2] << 16 | data[i * 4 + 3] << 24);
                k *= c1;
                k = (k << 15) | (k >> 17);
                k *= c2;
                h ^= k;
                h = (h << 13) | (h >> 19);
                h = h * 5 + 0xe6546b64;
            }

            uint tail = 0;
            // rest is the length mod 4. The ifs cascade like a switch: rest 3 takes bytes 2, 1 and
            // 0; rest 2 takes bytes 1 and 0; rest 1 takes byte 0.
            int rest = data.Length & 3;
            if (rest == 3) tail ^= (uint)data[blocks * 4 + 2] << 16;
            if (rest >= 2) tail ^= (uint)data[blocks * 4 + 1] << 8;
            if (rest >= 1)
            {
                tail ^= data[blocks * 4];
                tail *= c1;
                tail = (tail << 15) | (tail >> 17);
                tail *= c2;
                h ^= tail;
            }

            // Mixing in the byte count makes the result depend on the length as well as the bytes.
            h ^= (uint)data.Length;
            h ^= h >> 16;
            h *= 0x85ebca6b;
            h ^= h >> 13;
            h *= 0xc2b2ae35;
            h ^= h >> 16;
            // The cast reinterprets the bits, so values above int.MaxValue come out negative.
            return (int)h;
        }
    }
}
