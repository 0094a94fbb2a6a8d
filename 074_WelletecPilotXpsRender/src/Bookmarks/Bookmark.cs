/*
 * Plain data for one bookmark: a description, optional content, a page number and an outline
 * level, which BookmarkNode uses to build a tree from a flat list and to flatten a tree back into
 * one.
 */
using System.Windows;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.XpsMerger.ViewModels;
using Welletec.Pilot.Theme.Controls;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Properties;

namespace Welletec.Pilot.XpsRender.Bookmarks
{
    public class Bookmark
    {
        public string BookmarkDescription { get; set; }
        public string BookmarkContent { get; private set; }
        public int PageNumber { get; private set; }
        /// <summary>
        /// Nesting depth: BookmarkNode places level-1 entries directly under the root and level n+1
        /// entries under a preceding level n entry.
        /// </summary>
        public int OutlineLevel { get; set; }


        public Bookmark(string bookmarkContent, string bookmarkDescription, int pageNumber)
        {
            PageNumber = pageNumber;
            BookmarkDescription = bookmarkDescription;
            BookmarkContent = bookmarkContent;
        }

        /// <summary>
        /// Leaves content null and the level at 0; GetBookmarksList uses this form and sets
        /// OutlineLevel afterwards.
        /// </summary>
        public Bookmark(string bookmarkDescription, int pageNumber)
        {
            PageNumber = pageNumber;
            BookmarkDescription = bookmarkDescription;
        }

        public Bookmark(string bookmarkContent, string bookmarkDescription, int pageNumber, int outlineLevel)
        {
            PageNumber = pageNumber;
            BookmarkDescription = bookmarkDescription;
            BookmarkContent = bookmarkContent;
            OutlineLevel = outlineLevel;
        }
    }
}
