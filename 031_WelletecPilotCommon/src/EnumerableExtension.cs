using System;
using System.Collections.Generic;
using System.Linq;


namespace Welletec.Pilot.Common
{
    public static class EnumerableExtension
    {
        /// <summary>
        /// Returns one past the largest key, or 1 for an empty sequence, e.g. keys 3 and 7 give 8.
        /// int.MaxValue wraps to a negative.
        /// </summary>
        public static long Next<T>(this IEnumerable<T> source, Func<T, long> func)
        {
            if (!source.Any())
                return 1;
            else
                return source.Max(func) + 1;
        }

        public static int Next<T>(this IEnumerable<T> source, Func<T, int> func)
        {
            if (!source.Any())
                return 1;
            else
                return source.Max(func) + 1;
        }

        /// <summary>
        /// A sequence of the one item (AutoImport's UserFolderDocumentTracker hands a single file on
        /// as a list of names).
        /// </summary>
        public static IEnumerable<T> ToEnumerable<T>(this T item)
        {
            yield return item;
        }

        /// <summary>
        /// The source itself when it is already a HashSet (its comparer kept), else a new set of its
        /// items.
        /// </summary>
        public static HashSet<T> AsHashSet<T>(this IEnumerable<T> source)
        {
            return source as HashSet<T> ?? new HashSet<T>(source);
        }

        /// <summary>
        /// The source itself when it is already a List, else a new list of its items.
        /// </summary>
        public static List<T> AsList<T>(this IEnumerable<T> source)
        {
            return source as List<T> ?? new List<T>(source);
        }
    }
}
