/*
 * Attached property that, when its value changes, finds that node among a TreeViewControl list's
 * items by Equals, then scrolls to and selects the matching item.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.XpsMerger.ViewModels;

namespace Welletec.Pilot.XpsRender.Bookmarks
{
    public class TreeSelectionBehavior
    {
        public static readonly DependencyProperty SelectedDocProperty =
            DependencyProperty.RegisterAttached(
                "SelectedDoc",
                typeof(NodeBase),
                typeof(TreeSelectionBehavior),
                new PropertyMetadata(new NodeBase(Guid.Empty), OnSelectedObjectIdChanged));

        public static NodeBase GetSelectedDoc(DependencyObject obj)
        {
            return (NodeBase)obj.GetValue(SelectedDocProperty);
        }

        public static void SetSelectedDoc(DependencyObject obj, NodeBase value)
        {
            obj.SetValue(SelectedDocProperty, value);
        }

        private static void OnSelectedObjectIdChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is TreeViewControl nodeTreeView)
            {
                var selectedNode = (NodeBase)e.NewValue;
                // A null value or an unbound list is ignored, and a node not among the items
                // leaves the selection unchanged.
                if (selectedNode == null || nodeTreeView.ListView.ItemsSource == null)
                {
                    return;
                }
                foreach (var nodeModel in nodeTreeView.ListView.ItemsSource.OfType<NodeBase>())
                {
                    if (nodeModel.Equals(selectedNode))
                    {
                        nodeTreeView.ListView.ScrollIntoView(nodeModel);
                        nodeTreeView.ListView.SelectedItem = nodeModel;
                        return;
                    }
                }
            }
            else
                throw new NotSupportedException("The SelectedDoc behavior can be attached to a TreeViewControl instance only.");
        }
    }
}
