/*
 * Orders browser entries for a non-generic sorted view: null entries come first, and a folder item
 * sorts ahead of a BrowserItem whatever the direction. All other pairs follow SortState. Without a
 * SortState, names compare ordinally; otherwise the chosen property is compared, and the result is
 * negated for descending order.
 */
using Welletec.Pilot.BimViewer.Tools.SettingsSerialization;
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Welletec.Pilot.BimViewer.Viewer.BrowserControl
{
    public class NewBrowserItemComparer: IComparer
    {
        public SortStateS SortState { get; set; }
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        private static extern int StrCmpLogicalW(string psz1, string psz2);
        public int Compare(object x, object y)
        {
            var o1 = (IBrowserItem)x;
            var o2 = (IBrowserItem)y;

            if (o1 == null && o2 == null)
                return 0;
            if (o1 == null)
                return -1;
            if (o2 == null)
                return 1;

            if (o1 is BrowserFolderItem folder && o2 is BrowserItem file)
            {
                return -1;
            }
            if (o1 is BrowserItem file1 && o2 is BrowserFolderItem folder1)
            {
                return 1;
            }
            if (SortState == null)
                return StringComparer.Ordinal.Compare(o1.Name, o2.Name);
            switch (SortState.PropertyName)
            {
                case "Name":
                    // StrCmpLogicalW compares digit runs by numeric value, so ascending order puts
                    // "Item2" before "Item10", where an ordinal comparison would put "Item10"
                    // first.
                    if (SortState.SortDirection == ListSortDirection.Ascending)
                        return StrCmpLogicalW(o1.Name, o2.Name);
                    return -StrCmpLogicalW(o1.Name, o2.Name);
                case "UserName":
                    // Ordinal comparison is case-sensitive, so "Zed" sorts before "adam" in
                    // ascending order.
                    var userNameComparison = StringComparer.Ordinal.Compare(o1.UserName, o2.UserName);
                    if (SortState.SortDirection == ListSortDirection.Ascending)
                        return userNameComparison;
                    return -userNameComparison;
                case "Date":
                    // An entry without a Source has no Date, and sorts before entries that have
                    // one.
                    var result = Nullable.Compare(o1.Date, o2.Date);
                    if (SortState.SortDirection == ListSortDirection.Ascending)
                        return result;
                    return -result;
            }
            // Any PropertyName other than Name, UserName or Date throws, so a sort state must name
            // one of those three.
            throw new NotSupportedException();
        }
    }
}
