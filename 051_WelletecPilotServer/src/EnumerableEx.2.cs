/*
 * Checks that a sequence of integers rises by exactly one at each step, for example 3,4,5 passes
 * and 3,5 fails.
 */
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Server
{
    internal static class EnumerableEx
    {
        public static bool IsSequential(this IEnumerable<int> array)
        {
            // Starting one below the first element lets the first comparison pass; an empty
            // sequence makes First throw, and the sequence is enumerated twice.
            var previous = array.First() - 1;
            foreach (var number in array)
            {
                if (number - previous != 1)
                {
                    return false;
                }
                previous = number;
            }
            return true;
        }
    }
}
