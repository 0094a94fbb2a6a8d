/*
 * Attached properties that make a ListBox select, scroll to and focus the item whose NavigationId
 * matches a requested Guid. Setting SelectedObjectId to a SelectionRequest runs
 * OnSelectedObjectIdChanged, which raises AwaitingForSelection and calls SelectItem. SelectItem
 * either selects the item through the dispatcher or, when the item is missing, waits for one
 * change on an observable ItemsSource and retries once. AwaitingForSelection is cleared once
 * SelectItem selects, gives up or sees the awaited change. Setting the attached ItemsSource only
 * rescrolls to the current selection, and SelectionRequest gives each request its own identity so
 * repeated requests for the same object still take effect.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements.Tools.Behaviors;


namespace Welletec.Pilot.Client.Controls
{
    public static partial class ObjectsListSelectionBehavior
    {
        /// <summary>
        /// Holds the current request; the default carries Guid.Empty, which the change callback
        /// ignores.
        /// </summary>
        public static readonly DependencyProperty SelectedObjectIdProperty =
                    DependencyProperty.RegisterAttached("SelectedObjectId", typeof(SelectionRequest), typeof(ObjectsListSelectionBehavior),
                        new PropertyMetadata(new SelectionRequest(Guid.Empty), OnSelectedObjectIdChanged));

        /// <summary>
        /// Set to true when a request with a non-empty id reaches a list that has items, and reset
        /// to false when SelectItem selects the item, abandons the attempt or sees the awaited
        /// collection change.
        /// </summary>
        public static readonly DependencyProperty AwaitingForSelectionProperty =
                    DependencyProperty.RegisterAttached("AwaitingForSelection", typeof(bool), typeof(ObjectsListSelectionBehavior),
                        new PropertyMetadata(false));

        /// <summary>
        /// Separate from ListBox.ItemsSource: a change here only triggers a rescroll to the current
        /// selection, while the item lookup reads ListBox.ItemsSource.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
                    DependencyProperty.RegisterAttached("ItemsSource", typeof(object), typeof(ObjectsListSelectionBehavior), new PropertyMetadata(null, OnItemsSourceChanged));

        public static SelectionRequest GetSelectedObjectId(DependencyObject obj)
        {
            return (SelectionRequest)obj.GetValue(SelectedObjectIdProperty);
        }

        public static void SetSelectedObjectId(DependencyObject obj, SelectionRequest value)
        {
            obj.SetValue(SelectedObjectIdProperty, value);
        }

        public static void SetAwaitingForSelection(DependencyObject element, bool value)
        {
            element.SetValue(AwaitingForSelectionProperty, value);
        }

        public static bool GetAwaitingForSelection(DependencyObject element)
        {
            return (bool)element.GetValue(AwaitingForSelectionProperty);
        }

        public static void SetItemsSource(UIElement element, object value)
        {
            element.SetValue(ItemsSourceProperty, value);
        }

        public static object GetItemsSource(UIElement element) 
        {
            return element.GetValue(ItemsSourceProperty);
        }

        private static void OnSelectedObjectIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) 
        {
            // Only ListBox and derived types are accepted; anything else throws as soon as a
            // request is set on it.
            var listView = d as ListBox;
            if (listView == null) 
            {
                throw new NotSupportedException("The ObjectsListSelectionBehavior.SelectedObjectId behavior can be attached to a GenericListView instance only.");
            }            
            
            // A value that is not a SelectionRequest is ignored.
            var requestOfItemSelection = e.NewValue as SelectionRequest;
            if (requestOfItemSelection == null)
                return;
            
            var selectedObjectId = requestOfItemSelection.SelectedObjectId;
            // With no items or an empty id there is nothing to look up, and AwaitingForSelection
            // is left as it was.
            if (listView.ItemsSource == null || selectedObjectId == Guid.Empty)
                return;

            // Declared before assignment so the lambda can name itself and detach from Loaded,
            // which keeps it one-shot.
            RoutedEventHandler selectItemOnceLoaded = null;
            selectItemOnceLoaded = (sender, args) => 
                {
                    listView.Loaded -= selectItemOnceLoaded;                   
                    SelectItem(listView, selectedObjectId,true);
                };
            // Marked pending before the attempt, so the flag is already up while SelectItem waits
            // for the dispatcher or for new items.
            listView.SetValue(AwaitingForSelectionProperty, true);
            if (!listView.IsLoaded) 
            {
                listView.Loaded -= selectItemOnceLoaded;
                listView.Loaded += selectItemOnceLoaded;                
            }

            // The selection is attempted right away with awaitNewItemsIfFailed set, so a missing
            // item can still be picked up from the next Add.
            selectItemOnceLoaded(listView,null);
        }

        /// <summary>
        /// Example: a request for id X on a list without X subscribes to CollectionChanged; a
        /// following Remove clears the flag and ends, while an Add retries with
        /// awaitNewItemsIfFailed false, selecting X if it arrived and otherwise just clearing the
        /// flag, so a request never waits more than once.
        /// </summary>
        private static void SelectItem(ListBox listView,Guid selectedObjectId, bool awaitNewItemsIfFailed)
        {
            var itemToSelect = listView.ItemsSource.OfType<INavigationAwareNode<Guid>>()
                                      .FirstOrDefault(x => x.NavigationId == selectedObjectId);
            if (itemToSelect != null)
            {
                listView.Dispatcher.RunAsync(() =>
                {
                    
                    listView.SetValue(AwaitingForSelectionProperty, false);

                    // Looked up again inside the dispatched work because the collection can change
                    // between the first check and this run; if the item has left, nothing is
                    // selected.
                    itemToSelect =
                        listView.ItemsSource.OfType<INavigationAwareNode<Guid>>()
                                .FirstOrDefault(x => x.NavigationId == selectedObjectId);



                    if (itemToSelect == null)
                        return;

                    listView.SelectedItem = itemToSelect;

                    // ListViewOnScrollBehavior is suspended around the programmatic scroll and
                    // resumed in a later Background-priority dispatch, after the scroll has been
                    // issued.
                    listView.SetValue(ListViewOnScrollBehavior.SuspendedProperty, true);
                    listView.ScrollIntoView(listView.SelectedItem);
                    listView.Dispatcher.RunAsync(
                        () => listView.SetValue(ListViewOnScrollBehavior.SuspendedProperty, false),
                        DispatcherPriority.Background);
                    var selectedItemIndex = listView.SelectedIndex;
                    // Guards ContainerFromIndex against a selection that did not take or an index
                    // outside Items.
                    if (listView.SelectedIndex < 0 || selectedItemIndex >= listView.Items.Count) 
                        return;
                    
                    // The container can be null when no row has been generated for the item; focus
                    // is then skipped.
                    var selectedListBoxItem = (FrameworkElement)listView.ItemContainerGenerator.ContainerFromIndex(listView.SelectedIndex);
                    if (selectedListBoxItem != null && !selectedListBoxItem.IsFocused)
                        listView.Dispatcher.RunAsync(() => selectedListBoxItem.Focus(), DispatcherPriority.Normal);
                }, DispatcherPriority.Background);
            }
            else if (awaitNewItemsIfFailed)
            {
                // Only a source that raises CollectionChanged can announce the item later;
                // otherwise the request is dropped.
                var targetCollection = listView.ItemsSource as INotifyCollectionChanged;
                if (targetCollection == null)
                {
                    listView.SetValue(AwaitingForSelectionProperty,false);
                    return;
                }

                NotifyCollectionChangedEventHandler collectionChangedHandler = null;
                collectionChangedHandler = (c, a) =>
                                           {
                                               (c as INotifyCollectionChanged).CollectionChanged -= collectionChangedHandler;
                                               listView.SetValue(AwaitingForSelectionProperty, false);
                                               // Any change unsubscribes the handler and clears the
                                               // pending flag, but only an Add leads to a retry.
                                               if (a.Action != NotifyCollectionChangedAction.Add)
                                                    return;
                                                SelectItem(listView, selectedObjectId, false);
                                           };
                targetCollection.CollectionChanged -= collectionChangedHandler;
                targetCollection.CollectionChanged += collectionChangedHandler;
            }
            else
                listView.SetValue(AwaitingForSelectionProperty,false);
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var listView = d as ListBox;
            if (listView == null)
            {
                throw new NotSupportedException("The ObjectsListSelectionBehavior.SelectedObjectId behavior can be attached to a GenericListView instance only.");
            }
            // Keeps the current selection visible after the attached items source changes.
            listView.Dispatcher.RunAsync(() => 
            { listView.ScrollIntoView(listView.SelectedItem); },
                                         DispatcherPriority.Normal);
            
        }
    }

    /// <summary>
    /// A one-off request: equality uses the per-instance _requestId rather than SelectedObjectId,
    /// so a new request for the same object still counts as a property change, and a request is
    /// equal only to itself.
    /// </summary>
    public class SelectionRequest 
    {
        public SelectionRequest(Guid selectedObjectId)
        {
            SelectedObjectId = selectedObjectId;
            _requestId = Guid.NewGuid();
        }

        public Guid SelectedObjectId { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as SelectionRequest;
            return other != null && other._requestId == _requestId;
        }

        public override int GetHashCode()
        {
            return _requestId.GetHashCode();
        }

        private readonly Guid _requestId;
    }

}
