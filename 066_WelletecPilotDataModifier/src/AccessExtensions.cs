/*
 * Reduces a list of access levels to the flags that every item holds; an empty list yields
 * AccessLevel.None.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    public static class AccessExtensions
    {
        public static AccessLevel Intersect(this IReadOnlyList<AccessLevel> accessLevels)
        {
            if (!accessLevels.Any())
                return AccessLevel.None;

            var acc = accessLevels[0];
            for (var i = 1; i < accessLevels.Count; i++)
            {
                // For View|Edit followed by View|Create, the result is View.
                acc &= accessLevels[i];
            }
            return acc;
        }
    }
}
