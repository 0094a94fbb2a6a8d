using System.Collections.Generic;

namespace Welletec.Pilot.Common
{
    public static class ReadOnlyListExtension
    {
        /// <summary>
        /// The source itself when it is already a read-only list (arrays and lists are), else a new
        /// list of its items; the items are enumerated once.
        /// </summary>
        public static IReadOnlyList<T> AsReadOnlyList<T>(this IEnumerable<T> source)
        {
            return source as IReadOnlyList<T> ?? new List<T>(source);
        }
    }
}
