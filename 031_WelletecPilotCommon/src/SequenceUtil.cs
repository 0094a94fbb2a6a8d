/*
 * Order-insensitive equality for Guid sequences: the counts must match, then both sides are sorted
 * and compared element by element, so duplicates must match in number.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Common
{
    public static class SequenceUtil
    {
        public static bool IsSequenceEqualsTo(this IEnumerable<Guid> first, IEnumerable<Guid> second)
        {
            // Unlike SequenceEqualIgnoreOrder, null inputs are not handled, because Count throws
            // on null.
            if (first.Count() != second.Count()) return false;
            return first.OrderBy(s => s).SequenceEqual(second.OrderBy(x => x));
        }
    }
}
