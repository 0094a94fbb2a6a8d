/*
 * Converts an Md5 made of two 64-bit parts to and from a 32-character hex string: the first part
 * fills the first 16 digits and the second part fills the next 16, both zero-padded.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.Process
{
    class Md5Converter
    {
        public static string ConvertToString(Md5 hash)
        {
            // Base-16 Convert.ToString gives lowercase digits without leading zeros, so 0xAB
            // becomes "ab" and is padded to "00000000000000ab"; negative parts already give 16
            // two's-complement digits.
            string part1HashInString = Convert.ToString(hash.Part1, 16);
            string part2HashInString = Convert.ToString(hash.Part2, 16);

            part1HashInString = AppendZeros(part1HashInString);
            part2HashInString = AppendZeros(part2HashInString);

            return part1HashInString + part2HashInString;
        }

        public static Md5 ConvertBack(string hash)
        {
            // Convert.ToInt64 in base 16 reads 16-digit values with the top bit set as negative
            // numbers, which reverses ConvertToString exactly.
            var md5 = new Md5
            {
                Part1 = Convert.ToInt64(hash.Substring(0, 16), 16),
                Part2 = Convert.ToInt64(hash.Substring(16, 16), 16)
            };
            return md5;
        }

        private static string AppendZeros(string part)
        {
            var result = part;
            while (result.Length < 16)
            {
                result = result.Insert(0, "0");
            }

            return result;
        }
    }
}
