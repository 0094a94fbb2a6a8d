/*
 * Flattens one folder part's outline tree into a depth-first list of bookmarks. Each bookmark uses
 * the item's title for both text fields, and its part-local page index is turned into a one-based
 * page across the whole folder.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.XpsRender.Bookmarks;
using Welletec.Pilot.XpsRender.TileRender;

namespace Welletec.Pilot.XpsRender.Folder
{
    public static class FolderBookmarks
    {
        public static List<Bookmark> Of(FolderDocumentPart part)
        {
            var bookmarks = new List<Bookmark>();
            // A null part gives an empty list rather than an exception.
            if (part == null)
            {
                return bookmarks;
            }
            foreach (var item in part.Outline)
            {
                Fill(bookmarks, item, part.FirstPage, 1);
            }
            return bookmarks;
        }

        private static void Fill(List<Bookmark> bookmarks, OutlineItem item, int firstPage, int level)
        {
            // Negative outline pages are clamped to 0. For example, item.Page 2 in a part with
            // FirstPage 10 becomes page 13.
            var page = Math.Max(item.Page, 0) + firstPage + 1;
            bookmarks.Add(new Bookmark(item.Title, item.Title, page, level));
            foreach (var child in item.Children)
            {
                Fill(bookmarks, child, firstPage, level + 1);
            }
        }
    }
}
