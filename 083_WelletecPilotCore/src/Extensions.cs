/*
 * Generic helpers comparing sequences as sets or as multisets and finding an index, plus string
 * helpers for file names, whitespace and length limits.
 */
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Core
{
    public static class Extensions
    {
        /// <summary>
        /// Compares distinct items with the default equality comparer: [1, 1, 2] and [2, 1] are
        /// equal. Two nulls are equal; exactly one null is not.
        /// </summary>
        public static bool ListEqualsIgnoreOrderAndDuplicates<T>(this IEnumerable<T> firstEnumerable, IEnumerable<T> secondEnumerable)
        {
            if (ReferenceEquals(firstEnumerable, null) && ReferenceEquals(secondEnumerable, null))
                return true;

            if (ReferenceEquals(firstEnumerable, null) || ReferenceEquals(secondEnumerable, null))
                return false;

            var hashResolutions = new HashSet<T>(firstEnumerable);
            return hashResolutions.SetEquals(secondEnumerable);
        }

        /// <summary>
        /// Multiset check: each item of the second removes one equal item from a copy of the first,
        /// so counts matter. For [1, 1, 2] against [1, 2], one 1 is left over and the result is
        /// false; [1, 2] against [2, 1] is true.
        /// </summary>
        public static bool SequenceEqualIgnoreOrder<T>(this IEnumerable<T> first, IEnumerable<T> second)
        {
            if (ReferenceEquals(first, null) && ReferenceEquals(second, null))
                return true;

            if (ReferenceEquals(first, null) || ReferenceEquals(second, null))
                return false;

            var firstList = first.ToList();
            if (second.Any(item => !firstList.Remove(item)))
                return false;
            return firstList.Count == 0;
        }

        /// <summary>
        /// Linear scan using static object.Equals, so null items match null; returns -1 when
        /// absent.
        /// </summary>
        public static int IndexOf<T>(this IReadOnlyList<T> collection, T item)
        {
            int index = 0;
            foreach (var readonlyListItem in collection)
            {
                if (Equals(item, readonlyListItem))
                    return index;
                index++;
            }
            return -1;
        }

        /// <summary>
        /// The text with every character that may not stand in a file name left out.
        /// </summary>
        public static string RemoveInvalidFileNameCharacters(this string text)
        {
            // Null and empty text are returned unchanged.
            if (string.IsNullOrEmpty(text))
                return text;
            var invalid = System.IO.Path.GetInvalidFileNameChars();
            return new string(text.Where(c => !invalid.Contains(c)).ToArray());
        }

        /// <summary>
        /// True when the text holds any whitespace character.
        /// </summary>
        public static bool IsContainWhiteSpace(this string text)
        {
            // Null text gives false rather than throwing.
            return text != null && text.Any(char.IsWhiteSpace);
        }

        /// <summary>
        /// The text cut to its first maxLength characters; shorter text and null are returned as
        /// they are.
        /// </summary>
        public static string LimitCharacters(this string text, int maxLength)
        {
            // For example "abcdef" with 3 gives "abc", while "ab" comes back as the same instance.
            if (text == null || text.Length <= maxLength)
                return text;
            return text.Substring(0, maxLength);
        }
    }
}
