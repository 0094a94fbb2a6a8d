/*
 * View model for the bookmarks tab: it owns a root BookmarkNode, supplies the tab's title and
 * icon, and adds new bookmarks. Setting SelectedNode also runs the node's go-to command, so
 * selecting a bookmark navigates to it.
 */
using System.Windows.Media;

using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.XpsMerger.ViewModels;
using Welletec.Pilot.XpsRender.Properties;
using System;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.XpsRender.Bookmarks
{
    public class BookmarkViewModel : TreeViewModelBase, ICompactTabItem
    {
        public BookmarkViewModel(bool isReadOnly) : base(isReadOnly)
        {
            // The root has an empty id and page 1 for both page numbers, and accepts children so
            // top-level bookmarks can be added.
            RootNode = new BookmarkNode(Guid.Empty, new PageInfo(1, 1)) { CanIncludeChildObjects = true };

            MoveToBookmarkCommand = new DelegateCommand<object>(MoveToNode)
            {
                Caption = Resources.MoveToBookmark
            };
        }

        public override NodeBase SelectedNode
        {
            get
            {
                return base.SelectedNode;
            }
            set
            {
                base.SelectedNode = value;
                // Reads the getter after assignment, so the command runs for whatever the base
                // stored; null or non-bookmark nodes run nothing.
                if (SelectedNode is BookmarkNode node)
                {
                    node.GoToCommand?.Execute(null);
                }
            }
        }

        public DelegateCommand<object> MoveToBookmarkCommand { get; protected set; }

        #region ICompactTabItem

        public string Title
        {
            get { return Resources.Bookmarks; }
        }

        public string CounterText
        {
            get { return null; }
        }

        public ImageSource Icon
        {
            get { return Welletec.Pilot.Theme.Icons.Instance.BookmarksTabIcon; }
        }

        public bool IsCounterHighlighted
        {
            get { return false; }
        }

        #endregion

        /// <summary>
        /// The new bookmark becomes a sibling of the selected node, or a root child when nothing is
        /// selected or the selection has no parent. It is then selected, which runs goToCommand,
        /// and put into edit mode so its default title can be renamed.
        /// </summary>
        public void CreateBookmark(IBookmarkPageInfo pageInfo, Action goToCommand)
        {
            var node = new BookmarkNode(Guid.NewGuid(), pageInfo)
            {
                Title = Resources.NewBookmark,
                CanIncludeChildObjects = true,
                ShowChildren = true,
                GoToCommand = new DelegateCommand(goToCommand)
            };

            if (SelectedNode != null && SelectedNode.Parent != null)
            {
                if (SelectedNode.Parent is NodeBase nodeParent)
                {
                    nodeParent.AddChild(node);
                }
            }
            else
            {
                RootNode.AddChild(node);
            }

            SelectedNode = node;
            IsInEditMode = true;
        }

        public override string ToString()
        {
            return Title;
        }
    }
}
