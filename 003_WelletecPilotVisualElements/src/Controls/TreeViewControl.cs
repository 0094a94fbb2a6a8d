/*
 * Wraps the theme's tree list in a user control. RootNode, SelectedNode and FilterRule are
 * dependency properties whose change callbacks push the value into ListView, while the list's own
 * events are re-raised from this control. Data flows one way into the list through those
 * callbacks. The list's selection comes back only as SelectedNodesChanged and SelectedNodeClicked
 * events, which carry a snapshot of SelectedNodes. Filter and FilterNextCommand go straight to the
 * list and keep no state of their own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.VisualElements.Controls
{
    /// <summary>
    /// A tree of node view models: the children of RootNode shown through the theme's TreeView
    /// (ListView), which tells selection, check and double-click changes.
    /// </summary>
    public class TreeViewControl : UserControl
    {
        public static readonly DependencyProperty RootNodeProperty = DependencyProperty.Register("RootNode",
            typeof(INodeViewModel), typeof(TreeViewControl), new PropertyMetadata(null, OnRootNodeChanged));
        public static readonly DependencyProperty SelectedNodeProperty = DependencyProperty.Register("SelectedNode",
            typeof(INodeViewModel), typeof(TreeViewControl), new PropertyMetadata(null, OnSelectedNodeChanged));
        public static readonly DependencyProperty SelecteNodeIdsProperty = DependencyProperty.Register("SelecteNodeIds",
            typeof(IEnumerable), typeof(TreeViewControl), new PropertyMetadata(null));
        public static readonly DependencyProperty NodesSourceProperty = DependencyProperty.Register("NodesSource",
            typeof(IEnumerable), typeof(TreeViewControl), new PropertyMetadata(null));
        public static readonly DependencyProperty AvailableMenuCommandsProperty = DependencyProperty.Register("AvailableMenuCommands",
            typeof(IEnumerable), typeof(TreeViewControl), new PropertyMetadata(null));
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly",
            typeof(bool), typeof(TreeViewControl), new PropertyMetadata(false));
        public static readonly DependencyProperty HighlightedObjectIdProperty = DependencyProperty.Register("HighlightedObjectId",
            typeof(Guid), typeof(TreeViewControl), new PropertyMetadata(Guid.Empty));
        public static readonly DependencyProperty FilterRuleProperty = DependencyProperty.Register("FilterRule",
            typeof(IFilterRule), typeof(TreeViewControl), new PropertyMetadata(null, OnFilterRuleChanged));

        public TreeViewControl()
        {
            // ListView is created before any handler below is attached and is the control's only
            // content, so every callback that uses it can rely on it existing.
            ListView = new Theme.Controls.TreeView();
            ListView.SelectionChanged += OnListSelectionChanged;
            // These lambdas re-raise each event with this control as sender and pass the list's
            // arguments through unchanged; with no subscriber the null-conditional call does
            // nothing.
            ListView.CheckedNodesChanged += (s, e) => CheckedNodesChanged?.Invoke(this, e);
            ListView.ItemDoubleClick += (s, e) => ItemDoubleClick?.Invoke(this, e);
            // The list's arguments are dropped here, and new ones are built from SelectedNodes as
            // they stand at the moment of the click.
            ListView.SelectedNodeClicked += (s, e) => SelectedNodeClicked?.Invoke(this, new SelectedNodesChangedEventArgs(SelectedNodes));
            Content = ListView;
            // Executes the list's own command with a null parameter, so callers can bind to a
            // command that exists from construction on.
            FilterNextCommand = new DelegateCommand(() => ListView.FilterNextCommand.Execute(null));
        }

        public event EventHandler<SelectedNodesChangedEventArgs> SelectedNodesChanged;
        public event EventHandler<TreeNodeEventArgs> CheckedNodesChanged;
        public event EventHandler<TreeNodeEventArgs> ItemDoubleClick;
        public event EventHandler<SelectedNodesChangedEventArgs> SelectedNodeClicked;

        public Theme.Controls.TreeView ListView { get; }

        public INodeViewModel RootNode
        {
            get { return (INodeViewModel)GetValue(RootNodeProperty); }
            set { SetValue(RootNodeProperty, value); }
        }

        /// <summary>
        /// The node to select; setting it selects it in the list and scrolls to it.
        /// </summary>
        public INodeViewModel SelectedNode
        {
            get { return (INodeViewModel)GetValue(SelectedNodeProperty); }
            set { SetValue(SelectedNodeProperty, value); }
        }

        public IEnumerable SelecteNodeIds
        {
            get { return (IEnumerable)GetValue(SelecteNodeIdsProperty); }
            set { SetValue(SelecteNodeIdsProperty, value); }
        }

        /// <summary>
        /// All nodes of the tree, flattened.
        /// </summary>
        public IEnumerable NodesSource
        {
            get { return (IEnumerable)GetValue(NodesSourceProperty); }
            set { SetValue(NodesSourceProperty, value); }
        }

        public IEnumerable AvailableMenuCommands
        {
            get { return (IEnumerable)GetValue(AvailableMenuCommandsProperty); }
            set { SetValue(AvailableMenuCommandsProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public Guid HighlightedObjectId
        {
            get { return (Guid)GetValue(HighlightedObjectIdProperty); }
            set { SetValue(HighlightedObjectIdProperty, value); }
        }

        /// <summary>
        /// The rule the list's filter box matches nodes by.
        /// </summary>
        public IFilterRule FilterRule
        {
            get { return (IFilterRule)GetValue(FilterRuleProperty); }
            set { SetValue(FilterRuleProperty, value); }
        }

        /// <summary>
        /// The rule the reference book's search box matches nodes by (the list's filter rule).
        /// </summary>
        public IFilterRule HighlightOnlyFilterRule
        {
            // Reads and writes FilterRule itself, so setting this also runs OnFilterRuleChanged
            // and reaches the list.
            get { return FilterRule; }
            set { FilterRule = value; }
        }

        /// <summary>
        /// The text the list's filter matches nodes against.
        /// </summary>
        public string Filter
        {
            // Not a dependency property: it holds no value here and only reads and writes the
            // list's FilterString, so it cannot be a binding target.
            get { return ListView.FilterString; }
            set { ListView.FilterString = value; }
        }

        /// <summary>
        /// Moves to the next node the filter matches (the list's FilterNextCommand).
        /// </summary>
        public DelegateCommand FilterNextCommand { get; }

        public IEnumerable<INodeViewModel> SelectedNodes
        {
            // Items that are not node view models are skipped. ToList copies the result, so a list
            // already returned does not change when the selection changes later.
            get { return ListView.SelectedItems.OfType<INodeViewModel>().ToList(); }
        }

        /// <summary>
        /// Unlike setting SelectedNode, this runs even when the node is already selected, and it
        /// can move focus.
        /// </summary>
        public void SelectAndScrollToNode(INodeViewModel node, bool setFocus)
        {
            ListView.SelectAndScrollToNode(node, setFocus);
        }

        private static void OnRootNodeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (TreeViewControl)d;
            // The root itself is not shown, only its children; a null root sets the list's
            // collection to null.
            control.ListView.TreeNodesCollection = ((INodeViewModel)e.NewValue)?.Children;
        }

        private static void OnSelectedNodeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var node = (INodeViewModel)e.NewValue;
            // A null value is ignored, so clearing SelectedNode leaves the list's selection as it
            // is. The callback runs only when the value changes, so setting the same node again
            // does not scroll. Focus is never moved here.
            if (node != null)
                ((TreeViewControl)d).ListView.SelectAndScrollToNode(node, false);
        }

        private static void OnFilterRuleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TreeViewControl)d).ListView.FilterRule = (IFilterRule)e.NewValue;
        }

        private void OnListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedNode is not written back here. Subscribers get the full current selection,
            // not the added and removed items of the list's arguments.
            SelectedNodesChanged?.Invoke(this, new SelectedNodesChangedEventArgs(SelectedNodes));
        }
    }
}
