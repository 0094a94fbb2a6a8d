/*
 * Builds the context menu of a bookmark tree item from the TreeViewModelBase attached to that item
 * through the ViewModel attached property. Construct adds fixed entries bound to the view model's
 * commands and to the item's edit command. It then adds an "add to group" submenu listing only the
 * groups the current selection may move into.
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
    public class NodeTreeContextMenuDirector : ContextMenuDirectorBase
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.RegisterAttached("ViewModel", typeof(TreeViewModelBase), typeof(NodeTreeContextMenuDirector));

        public static TreeViewModelBase GetViewModel(DependencyObject obj)
        {
            return (TreeViewModelBase) obj.GetValue(ViewModelProperty);
        }

        public static void SetViewModel(DependencyObject obj, TreeViewModelBase value)
        {
            obj.SetValue(ViewModelProperty, value);
        }

        protected internal override void Construct(IContextMenuBuilder contextMenu, FrameworkElement target)
        {
            var viewModel = GetViewModel(target);
            contextMenu.AddItem("miRemoveCommand").WithCommand(viewModel.RemoveCommand);
            contextMenu.AddItem("miMoveUpCommand").WithCommand(viewModel.MoveUpFileCommand);
            contextMenu.AddItem("miMoveDownCommand").WithCommand(viewModel.MoveDownFileCommand);
            contextMenu.AddItem("miEdit").WithCommand(target.GetValue(ItemEditBehavior.EditCommandProperty) as ICommand);
            contextMenu.AddItem("miCreateGroupCommand").WithCommand(viewModel.CreateGroupCommand);
            var nodes = viewModel.GroupNodes;
            // GroupNodes walks the whole tree on each read, so it is read once into nodes. With no
            // selected node, no groups or an empty selection, the menu ends after the five fixed
            // entries.
            if (viewModel.SelectedNode == null || nodes.Count == 0 || !viewModel.SelectedNodes.Any()) { return; }
            var subMenu = contextMenu.AddItem("miAddToGroupCommand").WithHeader(Resources.AddToGroup).CreateSubMenu(null);
            for (int i = 0; i < nodes.Count; i++)
            {
                var node = nodes[i];
                // Item names use the index in the full group list, so a skipped group leaves a
                // gap, e.g. miAddToGroup0 then miAddToGroup2, and names stay distinct.
                if (viewModel.CanMoveToNode(viewModel.SelectedNodes, node))
                    subMenu.AddItem($"miAddToGroup{i}").WithCommand(viewModel.AddToGroupCommand).WithCommandParameter(node).WithHeader(node.Title);
            }
            // The submenu's entry was the last one added, so Count - 1 removes it when no group
            // accepted the selection.
            if (subMenu.IsEmpty())
                contextMenu.RemoveItemAt(contextMenu.Count - 1);
        }
    }
}
