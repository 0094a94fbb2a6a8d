/*
 * Builds random strings of uppercase Latin letters and digits from one shared Random instance.
 */
namespace Welletec.Pilot.Converter.Tools
{
    using System;
    using System.Linq;

    internal static class StringExtensions
    {
        private static readonly Random Random = new Random();

        public static string RandomString(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            // Each position picks independently from the 36 characters, and a length of 0 yields
            // an empty string.
            return new string(Enumerable.Repeat(chars, length).Select(s => s[Random.Next(s.Length)]).ToArray());
        }
    }
}
