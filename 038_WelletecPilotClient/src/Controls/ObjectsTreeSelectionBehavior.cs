/*
 * Attached property that, when a new SelectionRequest is set on a TreeViewControl, scrolls its
 * inner ListView to the first IObjectNodeViewModel whose StorageItem.Id matches the request and
 * selects it. Nothing is retried if no node matches or the items are not there yet.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.Client.Controls
{
    public class ObjectsTreeSelectionBehavior
    {
        public static readonly DependencyProperty SelectedObjectIdProperty =
            DependencyProperty.RegisterAttached("SelectedObjectId", typeof(SelectionRequest), typeof(ObjectsTreeSelectionBehavior),
               new PropertyMetadata(new SelectionRequest(Guid.Empty), OnSelectedObjectIdChanged));

        public static SelectionRequest GetSelectedObjectId(DependencyObject obj)
        {
            return (SelectionRequest)obj.GetValue(SelectedObjectIdProperty);
        }

        public static void SetSelectedObjectId(DependencyObject obj, SelectionRequest value)
        {
            obj.SetValue(SelectedObjectIdProperty, value);
        }

        private static void OnSelectedObjectIdChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var treeView = sender as TreeViewControl;
            if (treeView == null)
            {
                throw new NotSupportedException("The SelectedObjectId behavior can be attached to a TreeViewControl instance only.");
            }

            var selectedObjectId = ((SelectionRequest)e.NewValue).SelectedObjectId;
            // Requests with an empty id, or a tree without items, are ignored.
            if (selectedObjectId == Guid.Empty || treeView.ListView.ItemsSource == null)
            {
                return;
            }

            foreach (var node in treeView.ListView.ItemsSource.OfType<IObjectNodeViewModel>())
            {
                if (node.StorageItem.Id == selectedObjectId)
                {
                    // Scrolling comes before selection, and the loop stops at the first match, so
                    // later nodes with the same id are never selected.
                    treeView.ListView.ScrollIntoView(node);
                    treeView.ListView.SelectedItem = node;
                    break;
                }
            }
        }
    }
}
