/*
 * Extension methods that read or change a single bit of a byte, where bit 0 is the least
 * significant; both methods reject positions outside 0 to 7.
 */
using System;

namespace Welletec.Pilot.Core
{
    public static class ByteExtensions
    {
        public static bool IsBitSet(this byte b, int pos)
        {
            if (pos < 0 || pos > 7)
            {
                throw new ArgumentOutOfRangeException("pos", "Index must be in the range of 0-7.");
            }
            return (b & (1 << pos)) != 0;
        }

        /// <summary>
        /// Bytes are values, so the caller must keep the result: 0b0101.SetBit(1, true) gives
        /// 0b0111, and 0b0101.SetBit(0, false) gives 0b0100.
        /// </summary>
        public static byte SetBit(this byte b, int pos, bool value)
        {
            if (pos < 0 || pos > 7)
            {
                throw new ArgumentOutOfRangeException("pos", "Index must be in the range of 0-7.");
            }
            if (!value)
            {
                return (byte)(b & ~(1 << pos));
            }
            return (byte)(b | (1 << pos));
        }
    }
}
