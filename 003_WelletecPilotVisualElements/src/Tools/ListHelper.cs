/*
 * Binary search over the sorted range from index to index plus length minus one, using the given
 * comparer.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.VisualElements.Tools
{
    public static class ListHelper
    {
        #region algorythms
        public static int BinarySearch<T>(IList<T> list, int index, int length, T value, IComparer<T> comparer)
        {
            int lf = index;
            int rg = index + length - 1;
            while (lf <= rg)
            {
                // Taking half the span avoids overflow of lf plus rg.
                int m = lf + ((rg - lf) >> 1);
                int cm = comparer.Compare(list[m], value);
                if (cm == 0)
                    return m;
                if (cm < 0)
                    lf = m + 1;
                else
                    rg = m - 1;
            }
            // When the value is missing, this returns the complement of the insertion point, so 3
            // becomes -4 and callers test for a negative result.
            return ~lf;
        }

        #endregion
    }
}
