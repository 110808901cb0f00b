/*
 * Computes the MD5 digest of a byte array in managed code. GetHash pads the input into 64-byte
 * blocks and feeds each block in order to ProcessBlock, which folds it into the four-word state
 * held in an ABCDStruct. GetHash then writes those words out little endian. The shift table S and
 * the sine table T are shared read-only state, built once when the class is first used.
 */
namespace welsaFen.Security.Cryptography
{
    using System;

    /// <summary>
    /// MD5 message digest (RFC 1321), kept in an <see cref="ABCDStruct"/> while the blocks are processed.
    /// </summary>
    public static class MD5
    {
        /// <summary>
        /// Left-rotation amounts for the 64 steps: each of the four rounds of 16 steps cycles
        /// through its own four shifts.
        /// </summary>
        private static readonly int[] S =
        {
            7, 12, 17, 22, 7, 12, 17, 22, 7, 12, 17, 22, 7, 12, 17, 22,
            5, 9, 14, 20, 5, 9, 14, 20, 5, 9, 14, 20, 5, 9, 14, 20,
            4, 11, 16, 23, 4, 11, 16, 23, 4, 11, 16, 23, 4, 11, 16, 23,
            6, 10, 15, 21, 6, 10, 15, 21, 6, 10, 15, 21, 6, 10, 15, 21
        };

        // T[i] = floor(abs(sin(i + 1)) * 2^32)
        private static readonly uint[] T = CreateTable();

        /// <summary>
        /// Returns the 16-byte MD5 digest of the input.
        /// </summary>
        public static byte[] GetHash(byte[] input)
        {
            if (input == null)
                throw new ArgumentNullException("input", "Unable to calculate hash over null input data");

            ABCDStruct abcd = new ABCDStruct
            {
                A = 0x67452301,
                B = 0xefcdab89,
                C = 0x98badcfe,
                D = 0x10325476
            };

            // Message, a 0x80 byte, zeros up to 56 mod 64, then the bit length as 64-bit little endian.
            int paddedLength = ((input.Length + 8) / 64 + 1) * 64;
            // Worked lengths: 55 bytes gives ((55+8)/64+1)*64 = 64, room for the 0x80 byte at
            // index 55 and the length in 56..63; 56 bytes gives 128, a second block; empty input
            // gives one 64-byte block. The new array is zero-filled, so only the marker and length
            // need writing.
            byte[] message = new byte[paddedLength];
            Array.Copy(input, message, input.Length);
            message[input.Length] = 0x80;
            ulong bitLength = (ulong)input.Length * 8;
            for (int i = 0; i < 8; i++)
                message[paddedLength - 8 + i] = (byte)(bitLength >> (8 * i));

            uint[] x = new uint[16];
            for (int offset = 0; offset < paddedLength; offset += 64)
            {
                for (int i = 0; i < 16; i++)
                    x[i] = BitConverterLE(message, offset + i * 4);
                ProcessBlock(ref abcd, x);
            }

            byte[] hash = new byte[16];
            WriteLE(abcd.A, hash, 0);
            WriteLE(abcd.B, hash, 4);
            WriteLE(abcd.C, hash, 8);
            WriteLE(abcd.D, hash, 12);
            return hash;
        }

        private static void ProcessBlock(ref ABCDStruct abcd, uint[] x)
        {
            uint a = abcd.A, b = abcd.B, c = abcd.C, d = abcd.D;
            for (int i = 0; i < 64; i++)
            {
                uint f;
                int g;
                if (i < 16)
                {
                    f = (b & c) | (~b & d);
                    g = i;
                }
                else if (i < 32)
                {
                    f = (b & d) | (c & ~d);
                    // Round two reads words 1, 6, 11, 0 and so on: for i = 17, (5*17+1) % 16 = 6.
                    g = (5 * i + 1) % 16;
                }
                else if (i < 48)
                {
                    f = b ^ c ^ d;
                    g = (3 * i + 5) % 16;
                }
                else
                {
                    f = c ^ (b | ~d);
                    g = (7 * i) % 16;
                }
                uint temp = d;
                d = c;
                c = b;
                // uint addition wraps modulo 2^32 in the default unchecked context, which is the
                // modular sum the digest needs.
                b = b + RotateLeft(a + f + T[i] + x[g], S[i]);
                a = temp;
            }
            abcd.A += a;
            abcd.B += b;
            abcd.C += c;
            abcd.D += d;
        }

        private static uint[] CreateTable()
        {
            uint[] table = new uint[64];
            for (int i = 0; i < 64; i++)
                table[i] = (uint)(long)Math.Floor(Math.Abs(Math.Sin(i + 1)) * 4294967296.0);
            return table;
        }

        private static uint RotateLeft(uint value, int shift)
        {
            return (value << shift) | (value >> (32 - shift));
        }

        private static uint BitConverterLE(byte[] buffer, int offset)
        {
            return (uint)(buffer[offset] | buffer[offset + 1] << 8 | buffer[offset + 2] << 16 | buffer[offset + 3] << 24);
        }

        private static void WriteLE(uint value, byte[] buffer, int offset)
        {
            buffer[offset] = (byte)value;
            buffer[offset + 1] = (byte)(value >> 8);
            buffer[offset + 2] = (byte)(value >> 16);
            buffer[offset + 3] = (byte)(value >> 24);
        }
    }
}
