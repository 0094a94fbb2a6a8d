/*
 * Orders strings the way Windows sorts file names, comparing runs of digits by numeric value, so
 * "file2" sorts before "file10". Nulls sort ahead of any string.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Welletec.Pilot.BimViewer.Tools
{
    public class NaturalComparer : IComparer<string>
    {
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        private static extern int StrCmpLogicalW(string psz1, string psz2);

        public static int Compare(string a, string b)
        {
            if (a == null && b == null)
                return 0;
            if (a == null)
                return -1;
            if (b == null)
                return 1;
            return StrCmpLogicalW(a, b);
        }

        /// <summary>
        /// The explicit interface implementation lets the comparer be passed to sorting APIs, while
        /// the static method stays callable without an instance.
        /// </summary>
        int IComparer<string>.Compare(string x, string y)
        {
            return Compare(x, y);
        }
    }
}
