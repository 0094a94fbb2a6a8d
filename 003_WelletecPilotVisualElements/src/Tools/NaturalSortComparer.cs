/*
 * Provides two IComparer sorts for item lists. Each resolves the compared value of an item through
 * an IPropertyResolver, compares it, and negates the result for descending order. The natural
 * comparison walks both strings together. Where both have a digit run at the current position, it
 * compares the runs as numbers; every other position is compared one character at a time.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;

namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// Sorts items by the text of a resolved value, with runs of digits compared as numbers
    /// ("file2" before "file10"); letters compare without case. Null values come first.
    /// </summary>
    public class NaturalSortComparer : IComparer
    {
        private readonly ListSortDirection _direction;
        private readonly IPropertyResolver _resolver;

        public NaturalSortComparer(ListSortDirection direction, IPropertyResolver resolver)
        {
            _direction = direction;
            _resolver = resolver;
        }

        public int Compare(object x, object y)
        {
            var result = CompareNatural(_resolver.Resolve(x)?.ToString(), _resolver.Resolve(y)?.ToString());
            // Negation also moves null values to the end when the order is descending.
            return _direction == ListSortDirection.Ascending ? result : -result;
        }

        public static int CompareNatural(string x, string y)
        {
            if (x == null || y == null)
            {
                // Two nulls are equal, and a single null sorts before any string, even an empty
                // one.
                return x == null ? (y == null ? 0 : -1) : 1;
            }
            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                {
                    var startX = i;
                    var startY = j;
                    while (i < x.Length && char.IsDigit(x[i])) i++;
                    while (j < y.Length && char.IsDigit(y[j])) j++;
                    // Leading zeros are removed so that a longer run of digits means a larger
                    // number. For example, 007 and 7 both become 7 and compare equal, while 2
                    // against 10 is decided by length, 1 against 2.
                    var numberX = x.Substring(startX, i - startX).TrimStart('0');
                    var numberY = y.Substring(startY, j - startY).TrimStart('0');
                    if (numberX.Length != numberY.Length)
                    {
                        return numberX.Length < numberY.Length ? -1 : 1;
                    }
                    // For equal-length runs of ASCII digits, ordinal order is the same as numeric
                    // order.
                    var byDigits = string.CompareOrdinal(numberX, numberY);
                    if (byDigits != 0)
                    {
                        return byDigits;
                    }
                }
                else
                {
                    var byChar = string.Compare(x, i, y, j, 1, CultureInfo.CurrentCulture, CompareOptions.IgnoreCase);
                    if (byChar != 0)
                    {
                        return byChar;
                    }
                    i++;
                    j++;
                }
            }
            // When one string ends first, the one with less left over sorts first, so file comes
            // before file2. The strings a007 and a7 end together and compare as 0.
            return (x.Length - i).CompareTo(y.Length - j);
        }
    }

    /// <summary>
    /// Sorts items by a resolved date (DateTime or nullable DateTime); items without a date come
    /// first.
    /// </summary>
    public class DateTimeComparer : IComparer
    {
        private readonly ListSortDirection _direction;
        private readonly IPropertyResolver _resolver;

        public DateTimeComparer(ListSortDirection direction, IPropertyResolver resolver)
        {
            _direction = direction;
            _resolver = resolver;
        }

        public int Compare(object x, object y)
        {
            var dateX = _resolver.Resolve(x) as DateTime?;
            var dateY = _resolver.Resolve(y) as DateTime?;
            // Values that are not dates also become null, and Nullable.Compare puts null before
            // any date.
            var result = Nullable.Compare(dateX, dateY);
            return _direction == ListSortDirection.Ascending ? result : -result;
        }
    }
}
