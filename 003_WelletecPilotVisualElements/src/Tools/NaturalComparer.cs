using System;
using System.Collections.Generic;

namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// Orders strings as people read them: runs of digits compare by their number, so "Unit 2" comes
    /// before "Unit 10"; other characters compare ignoring case. Null sorts before any string.
    /// </summary>
    public class NaturalComparer : IComparer<string>
    {
        public static readonly NaturalComparer Instance = new NaturalComparer();

        public static int Compare(string a, string b)
        {
            if (a == null && b == null)
                return 0;
            if (a == null)
                return -1;
            if (b == null)
                return 1;

            int i = 0, j = 0;
            while (i < a.Length && j < b.Length)
            {
                if (IsDigit(a[i]) && IsDigit(b[j]))
                {
                    // Leading zeros are skipped, then the longer run is the larger number.
                    var startA = SkipZeros(a, i);
                    var startB = SkipZeros(b, j);
                    var endA = SkipDigits(a, startA);
                    var endB = SkipDigits(b, startB);
                    if (endA - startA != endB - startB)
                        return endA - startA < endB - startB ? -1 : 1;
                    var digits = string.CompareOrdinal(a, startA, b, startB, endA - startA);
                    if (digits != 0)
                        return digits < 0 ? -1 : 1;
                    i = endA;
                    j = endB;
                    continue;
                }

                var chars = string.Compare(a, i, b, j, 1, StringComparison.CurrentCultureIgnoreCase);
                if (chars != 0)
                    return chars;
                i++;
                j++;
            }

            return (a.Length - i).CompareTo(b.Length - j);
        }

        int IComparer<string>.Compare(string x, string y)
        {
            return Compare(x, y);
        }

        private static bool IsDigit(char c)
        {
            return c >= '0' && c <= '9';
        }

        private static int SkipZeros(string s, int index)
        {
            while (index < s.Length && s[index] == '0')
                index++;
            return index;
        }

        private static int SkipDigits(string s, int index)
        {
            while (index < s.Length && IsDigit(s[index]))
                index++;
            return index;
        }
    }
}
