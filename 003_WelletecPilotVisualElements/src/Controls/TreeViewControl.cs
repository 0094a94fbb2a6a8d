using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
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

        public TreeViewControl()
        {
            ListView = new Theme.Controls.TreeView();
            ListView.SelectionChanged += OnListSelectionChanged;
            ListView.CheckedNodesChanged += (s, e) => CheckedNodesChanged?.Invoke(this, e);
            ListView.ItemDoubleClick += (s, e) => ItemDoubleClick?.Invoke(this, e);
            Content = ListView;
        }

        public event EventHandler<SelectedNodesChangedEventArgs> SelectedNodesChanged;
        public event EventHandler<TreeNodeEventArgs> CheckedNodesChanged;
        public event EventHandler<TreeNodeEventArgs> ItemDoubleClick;

        public Theme.Controls.TreeView ListView { get; }

        public INodeViewModel RootNode
        {
            get { return (INodeViewModel)GetValue(RootNodeProperty); }
            set { SetValue(RootNodeProperty, value); }
        }

        public IEnumerable<INodeViewModel> SelectedNodes
        {
            get { return ListView.SelectedItems.OfType<INodeViewModel>().ToList(); }
        }

        public void SelectAndScrollToNode(INodeViewModel node, bool setFocus)
        {
            ListView.SelectAndScrollToNode(node, setFocus);
        }

        private static void OnRootNodeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (TreeViewControl)d;
            control.ListView.TreeNodesCollection = ((INodeViewModel)e.NewValue)?.Children;
        }

        private void OnListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectedNodesChanged?.Invoke(this, new SelectedNodesChangedEventArgs(SelectedNodes));
        }
    }
}
