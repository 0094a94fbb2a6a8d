/*
 * Converts an Md5 struct of two longs to and from a 32-character lowercase hex string.
 */
using System;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public static class Md5Ext
    {
        public static string ToOldMd5String(this Md5 md5)
        {
            // Part1's eight bytes then Part2's eight bytes, in BitConverter's machine byte order,
            // become hex with dashes removed and lowercased.
            return BitConverter.ToString(
                 BitConverter.GetBytes(md5.Part1)
                     .Concat(BitConverter.GetBytes(md5.Part2))
                     .ToArray()).Replace("-", string.Empty).ToLower();
        }

        public static Md5 ToMd5Struct(this string oldMd5)
        {
            // Each piece from Split(2) is parsed as one base-16 byte; the first eight bytes then
            // rebuild Part1 and the next eight Part2, the reverse of ToOldMd5String.
            var bytes = oldMd5.Split(2)
                .Select(b => Convert.ToByte(b, 16))
                .ToArray();

            var part1 = BitConverter.ToInt64(bytes, 0);
            var part2 = BitConverter.ToInt64(bytes, 8);
            
            return new Md5 { Part1 = part1, Part2 = part2 };
        }
    }
}
