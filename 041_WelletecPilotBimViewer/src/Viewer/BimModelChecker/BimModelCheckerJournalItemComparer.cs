/*
 * Sorts tree items by name with shlwapi's StrCmpLogicalW, which compares runs of digits as
 * numbers, so "Check 2" comes before "Check 10". The constructor is private, which leaves Instance
 * as the only object.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Welletec.Pilot.BimViewer.Viewer.BimModelChecker;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker
{
    public class BimModelCheckerJournalItemComparer : IComparer<BimModelCheckerTreeItemBase>
    {
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern int StrCmpLogicalW(string psz1, string psz2);

        private BimModelCheckerJournalItemComparer() { }
        public static readonly BimModelCheckerJournalItemComparer Instance = new BimModelCheckerJournalItemComparer();

        public int Compare(BimModelCheckerTreeItemBase x, BimModelCheckerTreeItemBase y)
        {
            if (x == null && y == null) return 0;
            // Null items sort after every non-null item.
            if (x == null) return 1;
            if (y == null) return -1;            
            return StrCmpLogicalW(x.Name, y.Name);
        }
    }
}
