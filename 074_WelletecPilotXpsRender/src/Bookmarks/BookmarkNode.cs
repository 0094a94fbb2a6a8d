/*
 * Builds a bookmark tree from a flat, depth-first list of Bookmark entries with outline levels,
 * and flattens it back into the same form. Building pairs each entry with page info by source page
 * number and gives each node the same go-to action. When a node is selected, BookmarkViewModel
 * runs its GoToCommand to navigate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.XpsMerger.ViewModels;
using Microsoft.Practices.Prism.Commands;
using System.Windows.Input;

namespace Welletec.Pilot.XpsRender.Bookmarks
{
    public class BookmarkNode : NodeBase
    {
        public IBookmarkPageInfo PageInfo { get; set; }
        public ICommand GoToCommand { get; set; }

        public BookmarkNode(Guid id, IBookmarkPageInfo pageInfo) : base(id)
        {
            PageInfo = pageInfo;
        }


        /// <summary>
        /// Root constructor: this node stands at level 0 and takes the list's level-1 entries as
        /// children; a null page info list counts as empty.
        /// </summary>
        public BookmarkNode(
            List<Bookmark> bookmarks,
            IBookmarkPageInfo pageInfo,
            Action goToCommand,
            List<IBookmarkPageInfo> bookmarkPageInfos = null)
            : base(Guid.NewGuid())
        {
            PageInfo = pageInfo;
            if (goToCommand != null)
            {
                GoToCommand = new DelegateCommand(goToCommand);
            }

            AddChildrenRecursively(
                bookmarks,
                this,
                0,
                0,
                goToCommand,
                bookmarkPageInfos ?? new List<IBookmarkPageInfo>());
        }

        public List<Bookmark> GetBookmarksList()
        {
            var bookmarks = new List<Bookmark>();
            ReadChildrenRecursivly(ref bookmarks, this, 0);
            return bookmarks;
        }

        /// <summary>
        /// Pre-order walk: each node is added before its descendants at its parent's level plus
        /// one, so root children come out at level 1. It stores the destination page number, not
        /// the source page used when building.
        /// </summary>
        private void ReadChildrenRecursivly(ref List<Bookmark> bookmarks, BookmarkNode parent, int parentLevel)
        {
            foreach (var node in parent.Children.Cast<BookmarkNode>())
            {
                var currentBookmark = new Bookmark(node.Title, node.PageInfo.DestinationPageNumber)
                {
                    OutlineLevel = parentLevel + 1
                };
                bookmarks.Add(currentBookmark);
                ReadChildrenRecursivly(ref bookmarks, node, parentLevel + 1);
            }
        }

        private void AddChildrenRecursively(List<Bookmark> bookmarks, BookmarkNode parent, int parentLevel, int startIndex, Action goToCommand, List<IBookmarkPageInfo> bookmarkPageInfos)
        {
            for (var i = startIndex; i < bookmarks.Count; i++)
            {
                if (bookmarks[i].OutlineLevel == parentLevel)
                {
                    break;
                }

                if (bookmarks[i].OutlineLevel == parentLevel + 1)
                {
                    var pageNumber = bookmarks[i].PageNumber;
                    // Without a matching source page, a PageInfo is built from the bookmark's page
                    // number for both arguments.
                    var pageBookmarkInfo = bookmarkPageInfos.FirstOrDefault(x => x.SourcePageNumber == pageNumber) ??
                        new PageInfo(pageNumber, pageNumber);
                    var newNode = new BookmarkNode(Guid.NewGuid(), pageBookmarkInfo)
                    {
                        Title = bookmarks[i].BookmarkDescription,
                        GoToCommand = goToCommand == null ? null : new DelegateCommand(goToCommand)
                    };
                    parent.AddChild(newNode);

                    var nextBookmark = i + 1;

                    // Recursion starts only when the very next entry is one level deeper. Example,
                    // levels 1,2,2,1: the first entry gets both level-2 entries as children, the
                    // nested loop breaks at the last level-1 entry, and the outer loop skips the
                    // two level-2 entries and adds the last one as a root child.
                    if (nextBookmark < bookmarks.Count && bookmarks[nextBookmark].OutlineLevel == parentLevel + 2)
                    {
                        AddChildrenRecursively(bookmarks, newNode, parentLevel + 1, nextBookmark, goToCommand, bookmarkPageInfos);
                    }
                }
            }
        }
    }
}
