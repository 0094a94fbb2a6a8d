/*
 * Orders relation items by title for non-generic sorting, using the Windows shell's natural string
 * comparison.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace Welletec.Pilot.BimViewer.Viewer.ObjectsBrowser.ObjectProperties
{
    public class BimRelationsComparer : IComparer
    {
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        private static extern int StrCmpLogicalW(string psz1, string psz2);

        public static readonly BimRelationsComparer Instance = new BimRelationsComparer();

        private BimRelationsComparer()
        {
        }

        public int Compare(object x, object y)
        {
            var xItem = x as ObjectRelationItem;
            var yItem = y as ObjectRelationItem;
            // Anything that is not an ObjectRelationItem, including null, compares as equal to the
            // other argument.
            if (xItem == null || yItem == null)
            {
                return 0;
            }

            // StrCmpLogicalW ignores case and compares digit runs as numbers, so "Pipe 2" sorts
            // before "Pipe 10".
            return StrCmpLogicalW(xItem.Title, yItem.Title);
        }
    }
}
