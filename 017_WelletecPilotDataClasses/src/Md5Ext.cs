/*
 * Converts an MD5 hash between its Md5 form of two 64-bit parts and a 32-character lowercase hex
 * string. Each part becomes 8 bytes through BitConverter, so both directions use the machine's
 * byte order and a round trip returns the same parts.
 */
namespace Welletec.Pilot.DataClasses
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// Расширение над md5 хешем представляющим собой массив из 16 байт в структуру md5 из 2 типов long
    /// </summary>
    public static class Md5Ext
    {
        /// <summary>
        /// Преобразует структуру md5 в строку старого образца
        /// </summary>
        public static string ToOldMd5String(this Md5 md5)
        {
            var bytes = BitConverter.GetBytes(md5.Part1).Concat(BitConverter.GetBytes(md5.Part2)).ToArray();
            // BitConverter.ToString gives dash-separated uppercase pairs; dropping the dashes and
            // lowering the case leaves 32 hex characters for 16 bytes.
            return BitConverter.ToString(bytes).Replace("-", String.Empty).ToLower(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Преобразует строковое представление md5 в структуру md5
        /// </summary>
        public static Md5 ToMd5Struct(this string oldMd5)
        {
            // Each two-character chunk is parsed as hex, and a non-hex chunk throws
            // FormatException.
            var bytes = Split(oldMd5, 2).Select(b => Convert.ToByte(b, 16)).ToArray();

            // Needs at least 16 bytes or BitConverter throws; any bytes past the sixteenth are
            // ignored.
            var p1 = BitConverter.ToInt64(bytes, 0);
            var p2 = BitConverter.ToInt64(bytes, 8);

            return new Md5 { Part1 = p1, Part2 = p2 };
        }

        private static IEnumerable<string> Split(this string text, int chunkSize)
        {
            var lastWhitespace = 0;

            for (int i = 0; i < text.Length; i += chunkSize)
            {
                // On the first pass lastWhitespace is 0. A chunk with no space sets it to -1,
                // after which i simply steps by chunkSize, so "0a1b" yields "0a" and then "1b".
                if (lastWhitespace != -1)
                    i = lastWhitespace;

                var substring = text.Substring(i, Math.Min(chunkSize, text.Length - i));
                var indexWs = substring.LastIndexOf(" ", StringComparison.Ordinal);

                if (indexWs == -1 || substring.Length < chunkSize)
                {
                    lastWhitespace = indexWs;
                    yield return substring;
                }
                else
                {
                    lastWhitespace += indexWs;
                    var substr = text.Substring(i, Math.Min(indexWs, text.Length - i));
                    yield return substr;
                }
            }
        }
    }
}
