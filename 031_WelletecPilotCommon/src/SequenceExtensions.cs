/*
 * Multiset comparison: the method returns true when both sequences hold the same items with the
 * same counts, in any order.
 */
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Common
{
    public static class SequenceExtensions
    {
        public static bool SequenceEqualIgnoreOrder<T>(this IEnumerable<T> first, IEnumerable<T> second)
        {
            if (first==null && second == null)
                return true;
            if (first == null || second == null)
                return false;

            var firstList = first.ToList();

            // Each item of second removes one equal item from the copy; with [a,a,b] vs [a,b,b],
            // the second b finds nothing left, so the result is false.
            if (second.Any(item => !firstList.Remove(item)))
                return false;

            // Leftovers mean first had extra items, as with [a,a] vs [a].
            return firstList.Count == 0;
        }
    }
}
