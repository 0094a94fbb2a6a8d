/*
 * Holds an integer range as From and To, and merges overlapping or touching ranges into fewer,
 * wider ranges.
 */
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.VisualElements
{
    public class IndexRange
    {
        public int From { get; set; }
        public int To { get; set; }

        /// <summary>
        /// Length is To minus From, so 3..7 gives 4.
        /// </summary>
        public int Length => To - From;

        public IndexRange(int @from, int to)
        {
            From = @from;
            To = to;
        }

        public static IEnumerable<IndexRange> UnionIntersectedRanges(IEnumerable<IndexRange> ranges)
        {
            // Sorting by From lets a single forward pass fold each range into the one before it.
            // Merging writes To on the caller's own IndexRange objects.
            var ranges2 = new LinkedList<IndexRange>(ranges.OrderBy(x => x.From));

            var current = ranges2.First;
            while (current != null)
            {
                var next = current.Next;
                if (next == null)
                    break;

                // Touching ranges count as overlapping, so 1..3 and 3..5 become 1..5. The current
                // node stays put so it can absorb further ranges.
                if (next.Value.From <= current.Value.To)
                {
                    current.Value.To = System.Math.Max(current.Value.To, next.Value.To);
                    ranges2.Remove(next);
                }
                else
                    current = current.Next;
            }

            return ranges2;
        }
    }
}
