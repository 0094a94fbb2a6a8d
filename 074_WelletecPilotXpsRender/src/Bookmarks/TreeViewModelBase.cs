/*
 * Holds a bookmark tree of NodeBase items and the commands that edit it: remove, move among
 * siblings, sort the root's children by title, create a group and move the selection into a group.
 * SelectedNode and SelectedNodes carry the selection, and their setters refresh the move and
 * remove commands. Remove and MoveFile also refresh those commands after changing the tree.
 * AllNodes and GroupNodes are rebuilt from RootNode on every read, and CanMoveToNode guards group
 * moves against cycles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsMerger.ViewModels;
using Welletec.Pilot.XpsRender.Properties;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.XpsRender.Bookmarks
{
    public class TreeViewModelBase : PropertyChangedBase
    {
        /// <summary>
        /// Protected so derived view models can set the root directly, without the RootNode change
        /// notification.
        /// </summary>
        protected NodeBase _rootNode;
        private NodeBase _selectedNode;
        private List<NodeBase> _selectedNodes;
        private bool _isInEditMode;

        public TreeViewModelBase(bool isReadOnly)
        {
            IsReadOnly = isReadOnly;
            // Remove acts on the whole SelectedNodes list, so it is enabled only when that list
            // holds at least one node.
            RemoveCommand = new DelegateCommand(Remove, () => SelectedNodes != null && SelectedNodes.Any()) {Caption = VisualElements.Properties.Resources.Remove, Icon = Icons.Instance.MinusIcon};
            // Both move commands share MoveFile and CanMoveFile and differ only in the shift of -1
            // or +1 within the parent's children.
            MoveUpFileCommand = new DelegateCommand(() => MoveFile(-1), () => CanMoveFile(-1)) {Caption = VisualElements.Properties.Resources.CommandIncreaseSortPriorityCaption, Hint = VisualElements.Properties.Resources.CommandIncreaseSortPriorityCaption, Icon = Icons.Instance.UpArrowIcon};
            MoveDownFileCommand = new DelegateCommand(() => MoveFile(1), () => CanMoveFile(1)) {Caption = VisualElements.Properties.Resources.CommandDecreaseSortPriorityCaption, Hint = VisualElements.Properties.Resources.CommandDecreaseSortPriorityCaption, Icon = Icons.Instance.DownArrowIcon};
            SortByTitleCommand = new DelegateCommand(SortByTitle, CanSortByTitle) {Caption = Properties.Resources.SortByTitle, Icon = Icons.Instance.SortIcon};
            CreateGroupCommand = new DelegateCommand(CreateGroup) {Caption = Resources.CreateGroup};
            AddToGroupCommand = new DelegateCommand<object>(MoveToNode) {Caption = Resources.AddToGroup};
        }

        /// <summary>
        /// Not assigned in this class; derived classes can set it through the protected setter.
        /// </summary>
        public DelegateCommand AddDocumentCommand { get; protected set; }

        public DelegateCommand AddFileCommand { get; protected set; }

        public DelegateCommand RemoveCommand { get; protected set; }

        public DelegateCommand MoveUpFileCommand { get; protected set; }

        public DelegateCommand MoveDownFileCommand { get; protected set; }

        public DelegateCommand<object> AddToGroupCommand { get; protected set; }

        public DelegateCommand CreateGroupCommand { get; protected set; }

        public DelegateCommand SortByTitleCommand { get; protected set; }

        /// <summary>
        /// SortByTitleCommand is not refreshed here, since its state depends only on the root's
        /// children.
        /// </summary>
        public virtual NodeBase SelectedNode
        {
            get { return _selectedNode; }
            set
            {
                _selectedNode = value;
                NotifyOfPropertyChange("SelectedNode");
                MoveDownFileCommand.RaiseCanExecuteChanged();
                MoveUpFileCommand.RaiseCanExecuteChanged();
                RemoveCommand.RaiseCanExecuteChanged();
            }
        }

        public virtual List<NodeBase> SelectedNodes
        {
            get { return _selectedNodes; }
            set
            {
                _selectedNodes = value;
                NotifyOfPropertyChange("SelectedNodes");
                MoveDownFileCommand.RaiseCanExecuteChanged();
                MoveUpFileCommand.RaiseCanExecuteChanged();
                RemoveCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Pre-order walk of the tree without the root itself; a new list is built on every read.
        /// </summary>
        public List<NodeBase> AllNodes
        {
            get
            {
                var list = new List<NodeBase>();
                GetAllDocumentNodes(RootNode, ref list);
                return list;
            }
        }

        /// <summary>
        /// Only non-root nodes that can hold children, in pre-order; rebuilt on every read, which
        /// is why callers keep the result in a local.
        /// </summary>
        public List<NodeBase> GroupNodes
        {
            get
            {
                var nodes = new List<NodeBase>();
                GetAllGroupNodes(RootNode, ref nodes);
                return nodes;
            }
        }

        public virtual NodeBase RootNode
        {
            get { return _rootNode; }
            set
            {
                _rootNode = value;
                NotifyOfPropertyChange("RootNode");
            }
        }

        public bool IsInEditMode
        {
            get { return _isInEditMode; }
            set
            {
                _isInEditMode = value;
                NotifyOfPropertyChange("IsInEditMode");
            }
        }

        public bool IsReadOnly { get; private set; }

        /// <summary>
        /// Removes the item at indexA and inserts it at indexB, which equals a swap only for
        /// adjacent indexes. Example with A, B, C: Swap(0, 1) removes A, giving B, C, then inserts
        /// it at 1, giving B, A, C.
        /// </summary>
        public void Swap(ITreeNodesCollection<ITreeNode> children, int indexA, int indexB)
        {
            object tmp = children[indexA];
            children.RemoveAt(indexA);
            children.Insert(indexB, tmp);
        }

        /// <summary>
        /// True when every node to move is not the target, is not already a direct child of it and
        /// does not contain the target among its descendants, which would make a cycle. An empty
        /// list gives true.
        /// </summary>
        public bool CanMoveToNode(List<NodeBase> nodesToMove, NodeBase nodeDest)
        {
            return nodesToMove.All(node => !node.Equals(nodeDest) && !nodeDest.Children.OfType<NodeBase>().Contains(node) && !IsDescendant(node, nodeDest.ObjectId));
        }

        /// <summary>
        /// Handler of AddToGroupCommand, whose parameter is the destination; anything that is not a
        /// NodeBase is ignored. Each node is detached from its old parent first so that it is not
        /// held by two parents.
        /// </summary>
        protected void MoveToNode(object o)
        {
            var node = o as NodeBase;
            if (node != null)
                foreach (var selectedNode in SelectedNodes)
                {
                    var oldParent = selectedNode.Parent as NodeBase;
                    if (oldParent != null) oldParent.RemoveChild(selectedNode);
                    node.AddChild(selectedNode);
                }
        }

        /// <summary>
        /// Depth-first search by ObjectId: checks the direct children, then recurses into each; a
        /// leaf returns false.
        /// </summary>
        private bool IsDescendant(NodeBase node, Guid nodeId)
        {
            if (node.Children.Count > 0)
            {
                var children = node.Children.OfType<NodeBase>().ToList();
                if (children.Any(e => e.ObjectId.Equals(nodeId))) 
                    return true;

                return children.Any(child => IsDescendant(child, nodeId));
            }
            return false;
        }

        /// <summary>
        /// The list is cleared in place rather than through the setter, so the commands are
        /// refreshed by hand. Sorting is refreshed too, because removals can leave the root empty.
        /// </summary>
        private void Remove()
        {
            if (SelectedNodes != null && SelectedNodes.Any())
            {
                foreach (var selectedNode in SelectedNodes)
                {
                    selectedNode.RemoveSelf();
                }
                SelectedNodes.Clear();
                MoveDownFileCommand.RaiseCanExecuteChanged();
                MoveUpFileCommand.RaiseCanExecuteChanged();
                RemoveCommand.RaiseCanExecuteChanged();
                SortByTitleCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Example: the first child with shift -1 gives index -1, and the last child with +1 gives
        /// Count; both return false. Nodes without a parent, such as the root, cannot move.
        /// </summary>
        private bool CanMoveFile(int shift)
        {
            if (SelectedNode == null || SelectedNode.Parent == null) return false;
            var index = SelectedNode.Parent.Children.IndexOf(SelectedNode) + shift;
            return index >= 0 && index < SelectedNode.Parent.Children.Count;
        }

        private bool CanSortByTitle()
        {
            return RootNode.Children.Any();
        }

        private void MoveFile(int shift)
        {
            var node = SelectedNode;
            var parent = (NodeBase)SelectedNode.Parent;
            var oldIndex = parent.Children.IndexOf(node);
            var newIndex = oldIndex + shift;
            // Swap always gets the lower index first, so the upper node is taken out and
            // reinserted one place later. Example with A, B, C and B selected: down gives A, C, B,
            // and up gives B, A, C.
            if (shift > 0)
            {
                Swap(parent.Children, oldIndex, newIndex);
            }
            else
            {
                Swap(parent.Children, newIndex, oldIndex);
            }

            // Setting SelectedNode again raises CanExecuteChanged, so up and down reflect the
            // node's new position.
            SelectedNode = node;
            parent.NotifyChildren();
        }

        private void SortByTitle()
        {
            var root = RootNode;
            // Only the root's direct children are sorted. ToList fixes the order before the
            // collection is emptied, since OrderBy is evaluated lazily; equal titles keep their
            // relative order.
            var list = root.Children.OrderBy(x => x.Title).ToList();
            while (root.Children.Any()) root.Children.RemoveAt(0);
            foreach (var node in list)
                root.Children.Add(node);
            root.NotifyChildren();
        }

        private void CreateGroup()
        {
            // The new group goes under the selected node when it can hold children, otherwise
            // under the root.
            NodeBase parentNode;
            if (SelectedNode != null && SelectedNode.CanIncludeChildObjects)
                parentNode = SelectedNode;
            else
                parentNode = RootNode;
            
            var groupNode = new NodeBase(Guid.NewGuid())
            {
                Title = Resources.NewGroup,
                CanIncludeChildObjects = true,
                ShowChildren = true,
                Icon = Icons.Instance.FolderIcon
            };

            parentNode.AddChild(groupNode);
            IsInEditMode = true;
        }

        private void GetAllGroupNodes(NodeBase documentNode, ref List<NodeBase> list)
        {
            if (!documentNode.IsRoot)
            {
                if (documentNode.CanIncludeChildObjects)
                    list.Add(documentNode);
            }
            foreach (NodeBase childNode in documentNode.Children.OfType<NodeBase>())
            {
                GetAllGroupNodes(childNode, ref list);
            }
        }

        private void GetAllDocumentNodes(NodeBase documentNode, ref List<NodeBase> list)
        {
            if (!documentNode.IsRoot)
            {
                list.Add(documentNode);
            }
            foreach (NodeBase childNode in documentNode.Children.OfType<NodeBase>())
            {
                GetAllDocumentNodes(childNode, ref list);
            }
        }
    }
}
