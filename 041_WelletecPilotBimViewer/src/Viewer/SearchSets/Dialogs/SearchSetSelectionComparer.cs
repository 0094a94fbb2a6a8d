/*
 * Orders search set selection items: nulls come last, and of two items with different types, the
 * one whose type is the search folder type comes first. Items of the same type are ordered by name
 * with StrCmpLogicalW, which compares digit runs as numbers, so "Set 2" sorts before "Set 10".
 * Only the shared Instance can be used.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Welletec.Pilot.BimViewer.Viewer.SearchSets.Dialogs
{
    public class SearchSetSelectionComparer : IComparer<SearchSetSelectionItem>
    {
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        private static extern int StrCmpLogicalW(string psz1, string psz2);

        private SearchSetSelectionComparer()
        {
        }

        public int Compare(SearchSetSelectionItem x, SearchSetSelectionItem y)
        {
            if (x == null && y == null)
            {
                return 0;
            }
            if (x == null)
            {
                return 1;
            }
            if (y == null)
            {
                return -1;
            }

            var typeX = x.Source.Type.Id;
            var typeY = y.Source.Type.Id;
            if (typeX != typeY)
            {
                // Only x's type is checked against the folder type, using x's provider; if x is
                // not a folder, it sorts after y.
                if (typeX != x.SearchSetTypeProvider.GetSearchFolderType())
                    return 1;
                return -1;
            }

            return StrCmpLogicalW(x.Name, y.Name);
        }

        public static readonly SearchSetSelectionComparer Instance = new SearchSetSelectionComparer();
    }
}
