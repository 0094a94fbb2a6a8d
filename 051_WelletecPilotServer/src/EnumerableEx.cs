/*
 * Checks that a sequence of integers rises by exactly one at each step, such as 3, 4, 5.
 */
using System.Linq;

namespace Welletec.Pilot.Server
{
    internal static class EnumerableEx
    {
        public static bool IsSequential(this IEnumerable<int> array)
        {
            // Starting one below the first element lets the first comparison pass, and an empty
            // sequence throws here from First.
            int prev = array.First() - 1;
            foreach (var current in array)
            {
                if (current - prev != 1)
                    return false;
                prev = current;
            }
            return true;
        }
    }
}
