/*
 * Tracks which nodes of BimTreeView's source collection are selected by mirroring each node's
 * IsSelected into a set compared by reference. SetSourceItems subscribes to the collection and to
 * every node's PropertyChanged. Later adds, removes and resets update those subscriptions, and
 * each IsSelected change updates the set. Changes are announced through PropertyChanged for
 * SelectedItems and Count and through SelectedItemsChanged; while a BulkSelection session is open,
 * a single announcement follows its disposal instead. Attached properties on item containers also
 * turn a right-click on an unselected item into clearing the selection and a mouse-down raised on
 * the tree view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Welletec.Pilot.Theme.Tools;

namespace Welletec.Pilot.BimViewer.Controls.BimTreeView
{
    public class SelectionManager : INotifyPropertyChanged
    {
        public BimTreeView TreeView { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler SelectedItemsChanged;

        /// <summary>
        /// Only change notifications naming this property update the selected set.
        /// </summary>
        private const string SelectedItempPropertyName = "IsSelected";

        private static readonly PropertyChangedEventArgs SelectedItemsChangedEventArgs =
            new PropertyChangedEventArgs("SelectedItems");

        private static readonly PropertyChangedEventArgs CountChangedEventArgs =
            new PropertyChangedEventArgs("Count");

        public static readonly DependencyProperty EnableProperty = DependencyProperty.RegisterAttached(
           "Enable", typeof(bool), typeof(SelectionManager), new PropertyMetadata(false, Enable));

        /// <summary>
        /// Inherited, so setting it on an element marks all its descendants; a right-click that
        /// starts inside a marked element keeps the default handling.
        /// </summary>
        public static readonly DependencyProperty IsSelectionTargetProperty = DependencyProperty.RegisterAttached(
            "IsSelectionTarget",
            typeof(bool),
            typeof(SelectionManager),
            new FrameworkPropertyMetadata(false) { Inherits = true });

        /// <summary>
        /// Compares by identity and hashes with RuntimeHelpers.GetHashCode, so nodes that override
        /// Equals or GetHashCode are still kept apart in the sets.
        /// </summary>
        public class ObjectReferenceEqualityComparer<T> : EqualityComparer<T> where T : class
        {
            private static IEqualityComparer<T> _defaultComparer;

            public static new IEqualityComparer<T> Default
            {
                get { return _defaultComparer ?? (_defaultComparer = new ObjectReferenceEqualityComparer<T>()); }
            }

            public override bool Equals(T x, T y)
            {
                return ReferenceEquals(x, y);
            }

            public override int GetHashCode(T obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }

        private readonly HashSet<ISelectableTreeNode> _selectedItems = new HashSet<ISelectableTreeNode>(ObjectReferenceEqualityComparer<ISelectableTreeNode>.Default);
        /// <summary>
        /// Nodes whose PropertyChanged this manager is attached to; the set keeps a handler from
        /// being attached twice.
        /// </summary>
        private readonly HashSet<ISelectableTreeNode> _subscriptions = new HashSet<ISelectableTreeNode>(ObjectReferenceEqualityComparer<ISelectableTreeNode>.Default);

        private bool _suppressSelectionChanged;
        /// <summary>
        /// Current source collection, which is enumerated again on Reset.
        /// </summary>
        private IEnumerable _items;

        public SelectionManager(BimTreeView treeView)
        {
            TreeView = treeView;
        }

        public void SetSourceItems(INotifyCollectionChanged notifyableCollection)
        {
            // Detaching from the previous source drops its nodes from both sets without changing
            // their IsSelected values. The list copy is needed because Unsubscribe removes from
            // _subscriptions while it is being enumerated.
            if (_items is INotifyCollectionChanged notifyCollr)
            {
                notifyCollr.CollectionChanged -= OnCollectionChanged;
                foreach (var item in _subscriptions.ToList())
                {
                    Unsubscribe(item);
                    RemoveFromSelected(item);
                }

                _subscriptions.Clear();
                _selectedItems.Clear();
            }

            if (notifyableCollection is IEnumerable items)
            {
                _items = items;
                foreach (ISelectableTreeNode item in items)
                {
                    Subscribe(item);
                    AcceptIsSelected(item);
                }
            }

            // notifyableCollection must not be null, since it is subscribed unconditionally. The
            // announcement below is raised even when the selection stayed empty.
            notifyableCollection.CollectionChanged += OnCollectionChanged;
            RaiseSelectedItemsChanged();
        }

        public IDisposable BulkSelection()
        {
            // The flag is a plain bool, not a counter, so with nested sessions the first one
            // disposed ends suppression and raises.
            _suppressSelectionChanged = true;
            return new SelectionSession(OnSelectionFinished);
        }

        public IReadOnlyCollection<ISelectableTreeNode> SelectedItems
        {
            // Returns the live set itself, which keeps changing after it is returned.
            get { return _selectedItems; }
            set
            {
                // Each IsSelected write below comes back through OnPropertyChanged, which edits
                // _selectedItems while notifications are suppressed. Disposal then raises one
                // change, even if nothing changed. Example: with {A, B} selected and a value of
                // [B, C], A is deselected, C is selected and B is untouched.
                using (BulkSelection())
                {
                    // A null value clears the selection.
                    var selection = value == null
                        ? new HashSet<ISelectableTreeNode>(ObjectReferenceEqualityComparer<ISelectableTreeNode>.Default)
                        : new HashSet<ISelectableTreeNode>(value, ObjectReferenceEqualityComparer<ISelectableTreeNode>.Default);

                    // ToList snapshots the set because deselecting removes from it during the
                    // loop. A node in value that was not subscribed through the source gets
                    // IsSelected set but never enters the set.
                    foreach (var item in _selectedItems.ToList())
                    {
                        if (!selection.Contains(item))
                            item.IsSelected = false;
                    }

                    foreach (var item in selection)
                    {
                        if (!item.IsSelected)
                            item.IsSelected = true;
                    }
                }
            }
        }

        public int Count => _selectedItems.Count;

        private class SelectionSession : IDisposable
        {
            private readonly Action _onDispose;

            public SelectionSession(Action onDispose)
            {
                _onDispose = onDispose;
            }

            public void Dispose()
            {
                _onDispose();
            }
        }

        /// <summary>
        /// Order of notifications: SelectedItems, then Count, then SelectedItemsChanged.
        /// </summary>
        private void RaiseSelectedItemsChanged()
        {
            if (_suppressSelectionChanged)
                return;
            PropertyChanged?.Invoke(this, SelectedItemsChangedEventArgs);
            PropertyChanged?.Invoke(this, CountChangedEventArgs);
            SelectedItemsChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnSelectionFinished()
        {
            _suppressSelectionChanged = false;
            RaiseSelectedItemsChanged();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The change is announced only if some node actually entered or left the selected set.
            var selectionChanged = false;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (ISelectableTreeNode item in e.NewItems)
                    {
                        Subscribe(item);
                        selectionChanged |= AcceptIsSelected(item);
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (ISelectableTreeNode item in e.OldItems)
                    {
                        Unsubscribe(item);
                        selectionChanged |= RemoveFromSelected(item);
                    }

                    break;
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    // Replace and Move are rejected, so the source collection may only add, remove
                    // or reset.
                    throw new NotSupportedException();
                case NotifyCollectionChangedAction.Reset:
                    // Reset carries no old items, so nodes still subscribed but no longer in
                    // _items are dropped. Then every current node is subscribed again, which does
                    // nothing for nodes already subscribed.
                    foreach (var item in _subscriptions.Except(_items.OfType<ISelectableTreeNode>()).ToList())
                    {
                        Unsubscribe(item);
                        selectionChanged |= RemoveFromSelected(item);
                    }

                    foreach (ISelectableTreeNode item in _items)
                    {
                        Subscribe(item);
                        selectionChanged |= AcceptIsSelected(item);
                    }

                    break;
            }

            if (selectionChanged)
                RaiseSelectedItemsChanged();
        }

        private void Subscribe(ISelectableTreeNode item)
        {
            if (_subscriptions.Add(item))
                item.PropertyChanged += OnPropertyChanged;
        }

        /// <summary>
        /// True only when the node is selected and was not already in the set.
        /// </summary>
        private bool AcceptIsSelected(ISelectableTreeNode item)
        {
            return item.IsSelected && _selectedItems.Add(item);
        }

        private void Unsubscribe(ISelectableTreeNode item)
        {
            if (_subscriptions.Remove(item))
                item.PropertyChanged -= OnPropertyChanged;
        }

        private bool RemoveFromSelected(ISelectableTreeNode item)
        {
            return _selectedItems.Remove(item);
        }

        /// <summary>
        /// Raises the change even when the set did not change, such as an IsSelected notification
        /// carrying the same value.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != SelectedItempPropertyName)
                return;
            var selectableItem = (ISelectableTreeNode)sender;
            if (selectableItem.IsSelected)
                _selectedItems.Add(selectableItem);
            else
                _selectedItems.Remove(selectableItem);

            RaiseSelectedItemsChanged();
        }

        public static void SetIsSelectionTarget(UIElement element, bool value)
        {
            element.SetValue(IsSelectionTargetProperty, value);
        }

        public static bool GetIsSelectionTarget(UIElement element)
        {
            return (bool)element.GetValue(IsSelectionTargetProperty);
        }

        public static void SetEnable(UIElement element, bool value)
        {
            element.SetValue(EnableProperty, value);
        }

        public static bool GetEnable(UIElement element)
        {
            return (bool)element.GetValue(EnableProperty);
        }

        /// <summary>
        /// The sender must be a TreeViewItemContainer. The handler is attached whenever the value
        /// changes, including a change to false.
        /// </summary>
        private static void Enable(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var treeViewItem = (TreeViewItemContainer)sender;
            treeViewItem.PreviewMouseRightButtonDown += PreviewMouseRightButtonDown;
        }

        /// <summary>
        /// A right-click on a selected item, on a source that is not a DependencyObject, or inside
        /// a selection target keeps the default handling. Otherwise the selection is cleared and a
        /// new right-button MouseDown with the tree view as source is raised on the tree view. The
        /// original event is then marked handled so the item does not process it.
        /// </summary>
        private static void PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var treeViewItem = (TreeViewItemContainer)sender;
            if (treeViewItem.IsSelected)
                return;
            var dependencyObject = e.OriginalSource as DependencyObject;
            if (dependencyObject == null || (bool)dependencyObject.GetValue(IsSelectionTargetProperty))
                return;
            var treeView = LayoutHelper.FindParent<BimTreeView>(treeViewItem);
            if (treeView == null)
                return;
            treeView.ClearSelection();
            var eventArg = new MouseButtonEventArgs(e.MouseDevice, 1, MouseButton.Right);
            eventArg.RoutedEvent = Mouse.MouseDownEvent;
            eventArg.Source = treeView;
            treeView.RaiseEvent(eventArg);
            e.Handled = true;
        }
    }
}
