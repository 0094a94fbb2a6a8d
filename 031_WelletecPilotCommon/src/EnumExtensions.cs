/*
 * Lists the members of enum type T that are set in a value and stand for exactly one bit. Zero
 * members and combined members are left out.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Welletec.Pilot.Common
{
    public static class EnumExtensions
    {
        public static IEnumerable<T> GetSetFlags<T>(this Enum source) where T : Enum
        {
            if (source == null) throw new ArgumentNullException(nameof(source));

            return Enum.GetValues(typeof(T))
                .Cast<T>()
                .Where(x =>
                {
                    // The source is cast to T, so it must be a T. The cast and the filter run
                    // lazily, only when the result is enumerated.
                    var hasFlag = ((T)(object)source).HasFlag(x);
                    // number & (number - 1) clears the lowest set bit, so the result is zero only
                    // for powers of two: 4 (100) passes, while 6 (110) does not.
                    var isExactOneFlag = Convert.ToInt64(x) is var number 
                        && number != 0 
                        && (number & (number - 1)) == 0;
                    return hasFlag && isExactOneFlag;
                });
        }
    }
}
