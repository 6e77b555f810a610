/*
 * Computes MD5 digests in managed code. GetHash pads the input, reads each 64-byte block as 16
 * little-endian words and folds it into the four-word state with Transform. It then writes the
 * state out as 16 bytes. GetHashString encodes the text as UTF-8 and formats the digest as
 * lower-case hex. The rotation table and the sine-derived table are built once and shared by every
 * call.
 */
using System;
using System.Text;

namespace Lantavik.Util
{
    /// <summary>
    /// MD5 (RFC 1321), which the phone's framework lacks. The state is an ABCDStruct, updated one
    /// 64-byte block at a time.
    /// </summary>
    public class MD5
    {
        private static readonly int[] shifts = {
            7, 12, 17, 22, 7, 12, 17, 22, 7, 12, 17, 22, 7, 12, 17, 22,
            5, 9, 14, 20, 5, 9, 14, 20, 5, 9, 14, 20, 5, 9, 14, 20,
            4, 11, 16, 23, 4, 11, 16, 23, 4, 11, 16, 23, 4, 11, 16, 23,
            6, 10, 15, 21, 6, 10, 15, 21, 6, 10, 15, 21, 6, 10, 15, 21 };

        /// <summary>
        /// Built once, when the class is first used.
        /// </summary>
        private static readonly uint[] sines = MakeSines();

        /// <summary>
        /// The digest of the UTF-8 bytes of the text, as 32 lower-case hex digits.
        /// </summary>
        public static string GetHashString(string text)
        {
            byte[] digest = GetHash(Encoding.UTF8.GetBytes(text));
            StringBuilder sb = new StringBuilder(32);
            foreach (byte b in digest)
            {
                // "x2" gives two lower-case digits per byte, so the result is always 32
                // characters.
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }

        public static byte[] GetHash(byte[] input)
        {
            ABCDStruct abcd = new ABCDStruct();
            abcd.A = 0x67452301;
            abcd.B = 0xefcdab89;
            abcd.C = 0x98badcfe;
            abcd.D = 0x10325476;

            // The message, a 0x80 byte, zeros up to 56 mod 64, then the bit length little-endian.
            int padded = ((input.Length + 8) / 64 + 1) * 64;
            // This leaves room for 0x80 and the 8 length bytes: an input of 0 or 55 bytes pads to
            // 64, and an input of 56 bytes pads to 128.
            byte[] message = new byte[padded];
            Array.Copy(input, message, input.Length);
            message[input.Length] = 0x80;
            // The length in bits is stored modulo 2^64, in the last 8 bytes of the buffer.
            ulong bits = (ulong)input.Length * 8;
            for (int i = 0; i < 8; i++)
            {
                message[padded - 8 + i] = (byte)(bits >> (8 * i));
            }

            uint[] x = new uint[16];
            for (int offset = 0; offset < padded; offset += 64)
            {
                for (int i = 0; i < 16; i++)
                {
                    x[i] = BitConverter.ToUInt32(message, offset + i * 4);
                    // The words must be little-endian, so on a big-endian CPU each one is
                    // byte-swapped.
                    if (!BitConverter.IsLittleEndian)
                    {
                        x[i] = (x[i] >> 24) | ((x[i] >> 8) & 0xff00) | ((x[i] << 8) & 0xff0000) | (x[i] << 24);
                    }
                }
                abcd = Transform(abcd, x);
            }

            byte[] digest = new byte[16];
            uint[] words = { abcd.A, abcd.B, abcd.C, abcd.D };
            for (int i = 0; i < 16; i++)
            {
                // The digest writes A, B, C and D in order, each lowest byte first.
                digest[i] = (byte)(words[i / 4] >> (8 * (i % 4)));
            }
            return digest;
        }

        private static ABCDStruct Transform(ABCDStruct state, uint[] x)
        {
            uint a = state.A, b = state.B, c = state.C, d = state.D;
            // Runs 64 steps in four rounds of 16, each round with its own mixing function and word
            // order. The first step of each round reads word 0, 1, 5 and 0 respectively; for
            // example, (5*16+1)%16 is 1.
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
                    f = (d & b) | (~d & c);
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
                uint sum = a + f + sines[i] + x[g];
                a = d;
                d = c;
                c = b;
                // Rotates sum left by shifts[i] bits and adds it to b, then shifts the registers
                // by one, so a, b, c and d change places on each step.
                b = b + ((sum << shifts[i]) | (sum >> (32 - shifts[i])));
            }
            // The block's result is added to the incoming state, which chains each block to the
            // ones before it.
            state.A += a;
            state.B += b;
            state.C += c;
            state.D += d;
            return state;
        }

        private static uint[] MakeSines()
        {
            uint[] t = new uint[64];
            for (int i = 0; i < 64; i++)
            {
                // Each entry is the integer part of |sin(i+1)| times 2^32. Casting through long
                // keeps values at or above 2^31 from overflowing.
                t[i] = (uint)(long)Math.Floor(Math.Abs(Math.Sin(i + 1)) * 4294967296.0);
            }
            return t;
        }
    }
}
