/*
 * Records and restores where an objects list was, as a path of the selected item, its current
 * parent and that parent's visual ancestors. Two attached properties hold the state:
 * CurrentParent, which refuses nodes without a navigation Id, and RestoreSelection, which inherits
 * down the element tree. Saving reads the path at once. Applying waits for the list's next Loaded
 * event, shows the parent, then reselects the item in background dispatcher passes.
 */
namespace Welletec.Pilot.Client.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using ClientCore;
    using VisualElements.Tools;

    internal static class ListViewNavigationPath
    {
        /// <summary>
        /// The coerce callback keeps the previous value whenever the new one is not restorable.
        /// </summary>
        public static readonly DependencyProperty CurrentParentProperty =
            DependencyProperty.RegisterAttached("CurrentParent", typeof(NodeViewModel),
                typeof(ListViewNavigationPath),
                new PropertyMetadata(null, CurrentParentChnaged, CoerceCurrentParent));

        /// <summary>
        /// Inherits is set, so a value set on an ancestor element applies to descendants; the
        /// default is true.
        /// </summary>
        public static readonly DependencyProperty RestoreSelectionProperty = DependencyProperty.RegisterAttached("RestoreSelection", typeof(bool),
            typeof(ListViewNavigationPath), new FrameworkPropertyMetadata {Inherits = true, DefaultValue = true});

        public static void SetCurrentParent(UIElement element, NodeViewModel value)
        {
            element.SetValue(CurrentParentProperty, value);
        }

        public static NodeViewModel GetCurrentParent(UIElement element)
        {
            return (NodeViewModel) element.GetValue(CurrentParentProperty);
        }

        private static object CoerceCurrentParent(DependencyObject sender, object baseValue)
        {
            var newValue = (NodeViewModel) baseValue;
            
            // Example: setting null or a node whose NavigationId is Guid.Empty returns the current
            // value, so the earlier parent stays.
            return !newValue.IsRestorable()
                ? sender.GetValue(CurrentParentProperty)
                : newValue;
        }

        private static void CurrentParentChnaged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        public static void SetRestoreSelection(UIElement element, bool value)
        {
            element.SetValue(RestoreSelectionProperty, value);
        }

        public static bool GetRestoreSelection(UIElement element)
        {
            return (bool) element.GetValue(RestoreSelectionProperty);
        }

        /// <summary>
        /// Example: item S selected under parent P, whose visual parent is R with none above, gives
        /// [S, P, R]. The first two slots are always present and hold Guid.Empty when nothing is
        /// selected or no parent is set; ancestors are appended only while VisualParent is
        /// non-null.
        /// </summary>
        public static List<Guid> GetSelectedItemNavigationPath(this ObjectsList objectList)
        {
            var result = new List<Guid>();
            NodeViewModel currentParent = objectList.GetValue(CurrentParentProperty) as NodeViewModel;
            var selectedItem = objectList.lv.SelectedItem as NodeViewModel;

            result.Add(selectedItem == null ? Guid.Empty : selectedItem.NavigationId);
            result.Add(currentParent == null ? Guid.Empty : currentParent.NavigationId);

            while (currentParent != null)
            {
                currentParent = currentParent.VisualParent;
                if (currentParent != null) result.Add(currentParent.NavigationId);
            }

            return result;
        }

        public static void ApplyItemNavigationPath(this ObjectsList objectsList, List<Guid> path)
        {
            // At least the selected-item and parent entries are needed; shorter paths are ignored.
            if(path.Count < 2) return;
            
            RoutedEventHandler objectsListOnLoaded = null;
            // The handler is declared first and assigned afterwards so the lambda can refer to
            // itself and unsubscribe.
            objectsListOnLoaded = (s, a) =>
            {
                var selectedItemId = path.First();
                var ovm = (ObjectsListViewModel) objectsList.DataContext;
                
                //navigate to parent
                ovm.ShowNode(path[1], true);

                // Selection is restored only when RestoreSelection, possibly inherited from an
                // ancestor, is true.
                if ((bool)objectsList.GetValue(RestoreSelectionProperty))
                {
                    // This is queued at background priority, and CurrentParent is read when it
                    // runs, not when the Loaded handler started.
                    objectsList.Dispatcher.RunAsync(() =>
                    {
                        var currentParent = (NodeViewModel) objectsList.GetValue(CurrentParentProperty);
                        var selectedNode =
                            currentParent.Children.FirstOrDefault(x => x.NavigationId == selectedItemId);
                        // If the saved item is not among the parent's children, the list's
                        // selection is refreshed instead.
                        if (selectedNode != null)
                        {
                            objectsList.Dispatcher.RunAsync(() =>
                            {
                                objectsList.lv.SelectedItem = selectedNode;
                            }, System.Windows.Threading.DispatcherPriority.Background);
                        }
                        else
                        {
                            objectsList.listView.UpdateSelection();
                        }

                    }, System.Windows.Threading.DispatcherPriority.Background);
                }                           

                // Removing the handler limits the restore to the first Loaded event after the
                // call.
                objectsList.Loaded -= objectsListOnLoaded;
            };
            
            objectsList.Loaded += objectsListOnLoaded;
        }
        
        private static bool IsRestorable(this NodeViewModel node)
        {
            // Null nodes and Guid.Empty Ids count as not restorable.
            return node != null && node.NavigationId != Guid.Empty;
        }
    }
}
