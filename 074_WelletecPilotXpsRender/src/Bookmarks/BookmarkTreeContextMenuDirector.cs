/*
 * Fills the bookmark tree's context menu from the view model attached to the target element. In
 * read-only mode nothing is added; otherwise it adds remove and edit items and a move submenu that
 * lists the root and each node the selection may be moved under.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements.Tools.Behaviors;
using Welletec.Pilot.XpsMerger.ViewModels;
using Welletec.Pilot.XpsRender.Properties;

namespace Welletec.Pilot.XpsRender.Bookmarks
{
    public class BookmarkTreeContextMenuDirector : ContextMenuDirectorBase
    {
        /// <summary>
        /// Carries the view model that Construct reads; it must be set on the target, since
        /// Construct reads IsReadOnly from it directly.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.RegisterAttached(
                "ViewModel",
                typeof(BookmarkViewModel),
                typeof(BookmarkTreeContextMenuDirector),
                new PropertyMetadata(null));

        public static BookmarkViewModel GetViewModel(DependencyObject obj)
        {
            return (BookmarkViewModel)obj.GetValue(ViewModelProperty);
        }

        public static void SetViewModel(DependencyObject obj, BookmarkViewModel value)
        {
            obj.SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// The target node is the command parameter, so MoveToBookmarkCommand receives the
        /// destination.
        /// </summary>
        private void AddItem(IContextMenuBuilder menu, BookmarkViewModel viewModel, NodeBase node, string title, int index)
        {
            menu.AddItem($"miMoveToBookmark{index}")
                .WithCommand(viewModel.MoveToBookmarkCommand)
                .WithCommandParameter(node)
                .WithHeader(title);
        }

        protected internal override void Construct(IContextMenuBuilder contextMenu, FrameworkElement target)
        {
            var viewModel = GetViewModel(target);
            if (viewModel.IsReadOnly)
            {
                return;
            }

            contextMenu.AddItem("miRemoveCommand")
                .WithCommand(viewModel.RemoveCommand);

            contextMenu.AddItem("miEdit")
                .WithCommand((ICommand)target.GetValue(ItemEditBehavior.EditCommandProperty));

            var nodes = viewModel.AllNodes;

            if (!nodes.Any() || viewModel.SelectedNode == null || !viewModel.SelectedNodes.Any())
            {
                return;
            }

            var menu = contextMenu.AddItem("miMoveToBookmarkCommand")
                .WithHeader(Resources.MoveToBookmark)
                .CreateSubMenu();

            // Only the first selected node's parent is checked; when it is not the root, an
            // add-to-root item goes first at index 0.
            var isFromRoot = viewModel.SelectedNodes[0].Parent.Equals(viewModel.RootNode);
            if (!isFromRoot)
            {
                AddItem(menu, viewModel, viewModel.RootNode, Resources.AddToRoot, 0);
            }

            foreach (var node in nodes)
            {
                if (viewModel.CanMoveToNode(viewModel.SelectedNodes, node))
                {
                    AddItem(menu, viewModel, node, node.Title, menu.Count);
                }
            }

            // The separator at position 1 sits between the root item and the node items and is
            // added only when both are present.
            if (menu.Count > 1 && !isFromRoot)
            {
                menu.AddSeparator(1);
            }

            // An empty submenu is dropped by removing the last menu item, which is the move entry
            // just added.
            if (menu.IsEmpty())
            {
                contextMenu.RemoveItemAt(contextMenu.Count - 1);
            }
        }
    }
}
