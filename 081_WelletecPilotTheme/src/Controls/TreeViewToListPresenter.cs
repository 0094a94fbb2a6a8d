/*
 * Flattens a tree of ITreeNode items into an ordered row list that a WPF collection view can show,
 * and keeps that list in step with the tree. The presenter holds each node reachable through
 * expanded parents in depth-first order. It listens to the top-level collection, to each expanded
 * node's children collection and to each row's property changes, and turns child additions,
 * removals and ShowChildren toggles into row inserts or removals at computed offsets. Filtering
 * and expand-to-match walk the source tree and set node properties with row handlers detached,
 * then rebuild all rows and raise Reset. The converter wraps one presenter in a
 * CollectionViewSource whose filter hides rows with IsVisible false and refreshes on the
 * presenter's RefreshRequested.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Theme.Controls
{
    /// <summary>
    /// Rows are read through the enumerator, Count and the non-generic IList members; the typed
    /// indexer and every add, insert, remove and clear member throw NotSupportedException.
    /// </summary>
    public class TreeViewToListPresenter : IList<ITreeNode>, INotifyCollectionChanged, IList
    {
        /// <summary>
        /// Rows in depth-first order, each node followed by its descendants reachable through
        /// expanded parents; every row here has this presenter's PropertyChanged handler attached.
        /// </summary>
        private readonly List<ITreeNode> _treeItemsPlain = new List<ITreeNode>();
        /// <summary>
        /// Delays the RefreshRequested raise queued when a row's IsVisible changes; the 50 ms span
        /// is handed to DelayedExecutor.
        /// </summary>
        private readonly DelayedExecutor _delayedExecutor = new DelayedExecutor(TimeSpan.FromMilliseconds(50));

        /// <summary>
        /// Top-level collection; its Parent is the root node, which OnCollectionChange uses to
        /// recognise top-level changes.
        /// </summary>
        private ITreeNodesCollection<ITreeNode> _sourceList;
        /// <summary>
        /// Built with a callback that raises CollectionChanged; every change notification in this
        /// class goes through its Notify.
        /// </summary>
        private readonly CollectionChangedManager _collectionChangedManager;
        /// <summary>
        /// True only while ResetFilter runs, so its IsVisible writes do not each queue a refresh.
        /// </summary>
        private bool _suppressNotifications;

        public event EventHandler RefreshRequested;

        public TreeViewToListPresenter()
        {
            _collectionChangedManager = new CollectionChangedManager(e => CollectionChanged?.Invoke(this, e));
        }

        /// <summary>
        /// Old rows lose their handlers before the old collection is dropped, so no node of the
        /// previous tree keeps calling back; rows are then rebuilt from the new source and one
        /// Reset is raised. A null source leaves the list empty.
        /// </summary>
        public void SetSourceList(ITreeNodesCollection<ITreeNode> sourceList)
        {
            foreach (var item in _treeItemsPlain)
            {
                DeinitializeTreeItem(item);
            }

            UnsubscribeToCollectionChanges(_sourceList);
            _sourceList = sourceList;
            SubscribeToCollectionChanges(sourceList);

            _treeItemsPlain.Clear();
            InitSourceList(sourceList);

            RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void SubscribeToCollectionChanges(INotifyCollectionChanged collection)
        {
            if (collection == null)
            {
                return;
            }
            collection.CollectionChanged += OnCollectionChange;
        }

        private void UnsubscribeToCollectionChanges(INotifyCollectionChanged collection)
        {
            if (collection == null)
            {
                return;
            }
            collection.CollectionChanged -= OnCollectionChange;
        }

        /// <summary>
        /// Handles changes of the top-level collection and of expanded children collections. offset
        /// starts at the row where the changed collection's first item sits: 0 for the top level,
        /// or the parent's row plus one. Changes under a parent with a collapsed ancestor are
        /// dropped, since none of those rows are shown.
        /// </summary>
        private void OnCollectionChange(object sender, NotifyCollectionChangedEventArgs e)
        {
            var sourceCollectionForItems = sender as ITreeNodesCollection<ITreeNode>;
            var offset = 0;

            ITreeNodesCollection<ITreeNode> currentLevelCollection;
            // A sender that is not a tree-node collection is handled as the top level.
            if (sourceCollectionForItems == null || sourceCollectionForItems.Parent.IsRoot)
            {
                currentLevelCollection = _sourceList;
            }
            else if (!CheckIfItemIsVisible(sourceCollectionForItems.Parent))
            {
                return;
            }
            else
            {
                offset = IndexOf(sourceCollectionForItems.Parent) + 1;
                currentLevelCollection = sourceCollectionForItems;
            }

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Example: with siblings A (expanded, two leaf children) and B before index 2,
                    // Take(2) covers A, its two children and B, so the new items go 4 rows past
                    // offset.
                    offset += CalculateCurrentLevelTreeIndex(e.NewStartingIndex, currentLevelCollection);
                    ExpandChildrenTreeItems(e.NewItems.Cast<ITreeNode>(), offset);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // OldStartingIndex is read against the collection after removal, where the
                    // siblings before it keep their positions, so the count gives the removed
                    // items' first row.
                    offset += CalculateCurrentLevelTreeIndex(e.OldStartingIndex, currentLevelCollection);
                    CollapseChildrenTreeItems(e.OldItems.Cast<ITreeNode>(), offset);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    RebuildChildrenTreeItems(sourceCollectionForItems, offset);
                    break;
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    // Only Add, Remove and Reset are mapped to rows; moved or replaced children
                    // throw.
                    throw new NotSupportedException();
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Number of rows taken by the first index siblings of one level, each counted with its
        /// expanded descendants.
        /// </summary>
        private static int CalculateCurrentLevelTreeIndex(int index, ITreeNodesCollection<ITreeNode> sourceList)
        {
            return CountExpandedRecursive(sourceList.Take(index));
        }

        private static int CountExpandedRecursive(IEnumerable<ITreeNode> nodes)
        {
            var count = 0;
            foreach (var node in nodes)
            {
                count++;
                // A collapsed node counts as one row; an expanded one adds its descendants' rows
                // as well.
                if (node.ShowChildren && node.Children.Count > 0)
                {
                    count += CountExpandedRecursive(node.Children);
                }
            }
            return count;
        }

        /// <summary>
        /// Checks that every ancestor above item up to the root is expanded; item's own
        /// ShowChildren is not looked at, and a top-level item returns true at once.
        /// </summary>
        private static bool CheckIfItemIsVisible(ITreeNode item)
        {
            for (var node = item.Parent; !node.IsRoot; node = node.Parent)
            {
                if (!node.ShowChildren)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Appends nodes depth-first, descending only into expanded nodes, and attaches handlers to
        /// each row as it goes.
        /// </summary>
        private void InitSourceList(IEnumerable<ITreeNode> sourceList)
        {
            if (sourceList == null)
            {
                return;
            }
            foreach (var item in sourceList)
            {
                InitializeTreeItem(item);
                _treeItemsPlain.Add(item);
                if (item.ShowChildren)
                {
                    InitSourceList(item.Children);
                }
            }
        }

        /// <summary>
        /// Its children collection is watched only while the node is expanded, so changes under
        /// collapsed nodes never reach OnCollectionChange.
        /// </summary>
        private void InitializeTreeItem(ITreeNode node)
        {
            node.PropertyChanged += OnTreeViewItemViewModelPropertyChanged;
            if (node.ShowChildren)
            {
                SubscribeToCollectionChanges(node.Children);
            }
        }

        /// <summary>
        /// Detaches both handlers whatever the expansion state; removing a handler that was never
        /// attached does nothing.
        /// </summary>
        private void DeinitializeTreeItem(ITreeNode item)
        {
            item.PropertyChanged -= OnTreeViewItemViewModelPropertyChanged;
            UnsubscribeToCollectionChanges(item.Children);
        }

        /// <summary>
        /// An IsVisible change queues a view refresh; a ShowChildren change watches or unwatches
        /// the children collection and inserts or removes the child rows right after the node's own
        /// row.
        /// </summary>
        private void OnTreeViewItemViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_suppressNotifications)
            {
                return;
            }

            var treeItem = (ITreeNode)sender;
            if (e.PropertyName == "IsVisible")
            {
                _delayedExecutor.Schedule(() => RefreshRequested?.Invoke(this, EventArgs.Empty));
            }

            if (e.PropertyName != "ShowChildren")
            {
                return;
            }

            if (treeItem.ShowChildren)
            {
                SubscribeToCollectionChanges(treeItem.Children);
            }
            else
            {
                UnsubscribeToCollectionChanges(treeItem.Children);
            }

            // A node without children changes no rows, though its collection watch was still
            // updated above.
            if (treeItem.Children == null || !treeItem.Children.Any())
            {
                return;
            }

            // If the node has no row, nothing is inserted or removed; otherwise child rows begin
            // one past it.
            var itemIndex = IndexOf(treeItem);
            if (itemIndex == -1)
            {
                return;
            }
            itemIndex++;

            if (treeItem.ShowChildren)
            {
                ExpandChildrenTreeItems(treeItem.Children, itemIndex);
            }
            else
            {
                CollapseChildrenTreeItems(treeItem.Children, itemIndex);
            }
        }

        /// <summary>
        /// Inserts the given nodes and their expanded descendants at index, attaching handlers to
        /// each. Example: expanding the node at row 3 whose children are X (expanded, with child Y)
        /// and Z inserts X, Y, Z at rows 4 to 6 and, being three items, raises Reset.
        /// </summary>
        private void ExpandChildrenTreeItems(IEnumerable<ITreeNode> subtree, int index)
        {
            var expanded = new List<ITreeNode>();
            GetTreeViewExpandedSubtree(subtree, ref expanded);
            if (!expanded.Any())
            {
                return;
            }
            foreach (var item in expanded)
            {
                InitializeTreeItem(item);
            }

            _treeItemsPlain.InsertRange(index, expanded);
            NotifyOfCollectionChanged(NotifyCollectionChangedAction.Add, expanded, index);
        }

        /// <summary>
        /// Removes the same shape of rows that ExpandChildrenTreeItems would insert, counted from
        /// the subtree's current expansion state; the count matches the rows only while the flat
        /// list is in step with the tree.
        /// </summary>
        private void CollapseChildrenTreeItems(IEnumerable<ITreeNode> subtree, int index)
        {
            var expanded = new List<ITreeNode>();
            GetTreeViewExpandedSubtree(subtree, ref expanded);
            if (!expanded.Any())
            {
                return;
            }
            foreach (var item in expanded)
            {
                DeinitializeTreeItem(item);
            }

            _treeItemsPlain.RemoveRange(index, expanded.Count);
            NotifyOfCollectionChanged(NotifyCollectionChangedAction.Remove, expanded, index);
        }

        private void RebuildChildrenTreeItems(IEnumerable<ITreeNode> subtree, int index)
        {
            // The old row count of a reset collection is not known, so the whole flat list is
            // rebuilt from the root after every current row drops its handlers.
            foreach (var item in _treeItemsPlain)
            {
                DeinitializeTreeItem(item);
            }
            RebuildPlainTree();
        }

        /// <summary>
        /// Every row is detached first, so the rebuild's reattach does not double the handlers.
        /// </summary>
        public void ClearTreeItems()
        {
            foreach (var item in _treeItemsPlain)
            {
                DeinitializeTreeItem(item);
            }
            // The source stays watched, since a cleared source is usually filled again; the rows
            // are taken from the source as it stands, so later changes find their offsets.
            RebuildPlainTree();
        }

        /// <summary>
        /// One item gives an exact Add or Remove at index; several give Reset, since WPF collection
        /// views do not accept multi-item Add or Remove events.
        /// </summary>
        private void NotifyOfCollectionChanged(NotifyCollectionChangedAction action, IList items, int index)
        {
            if (items.Count == 0)
            {
                return;
            }

            RaiseCollectionChanged(
               items.Count == 1
                   ? new NotifyCollectionChangedEventArgs(action, items[0], index)
                   : new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Preorder walk that descends through expanded nodes; a null entry is added but not
        /// descended into.
        /// </summary>
        private static void GetTreeViewExpandedSubtree(IEnumerable<ITreeNode> sourceTree, ref List<ITreeNode> output)
        {
            if (sourceTree == null)
            {
                return;
            }
            foreach (var branch in sourceTree)
            {
                output.Add(branch);
                if (branch != null && branch.ShowChildren)
                {
                    GetTreeViewExpandedSubtree(branch.Children, ref output);
                }
            }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        private void RaiseCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            _collectionChangedManager.Notify(e);
        }

        /// <summary>
        /// Handlers come off first, so the ShowChildren and IsVisible writes below cause no
        /// per-node inserts, removals or refreshes; RebuildPlainTree then reattaches them to the
        /// new rows and raises Reset.
        /// </summary>
        public void ApplyFilter(Predicate<ITreeNode> predicate)
        {
            UnsubscribeAll(_sourceList);
            UpdateMatchesRecursive(_sourceList, predicate);
            RebuildPlainTree();
        }

        /// <summary>
        /// Follows the same expanded branches the rows were built from, detaching each node's
        /// handlers.
        /// </summary>
        private void UnsubscribeAll(ITreeNodesCollection<ITreeNode> nodes)
        {
            if (nodes == null) return;

            foreach (var item in nodes)
            {
                DeinitializeTreeItem(item);
                if (item.ShowChildren)
                {
                    UnsubscribeAll(item.Children);
                }
            }
        }

        /// <summary>
        /// Makes every node visible and unhighlighted without changing expansion, then asks for one
        /// immediate refresh instead of one queued per changed node.
        /// </summary>
        public void ResetFilter()
        {
            _suppressNotifications = true;
            try
            {
                ResetFilterRecursive(_sourceList);
                RefreshRequested?.Invoke(this, EventArgs.Empty);
            }
            finally
            {
                _suppressNotifications = false;
            }
        }

        /// <summary>
        /// Expands the branches leading to a matching node and collapses the others, with handlers
        /// detached as in ApplyFilter, then rebuilds the rows.
        /// </summary>
        public void ExpandNodes(Predicate<ITreeNode> predicate)
        {
            UnsubscribeAll(_sourceList);
            ExpandToNodesRecursive(_sourceList, predicate);
            RebuildPlainTree();
        }

        /// <summary>
        /// Returns whether any node at this level matches or has a matching descendant; children
        /// are handled first, so a node's visibility uses their result. Example: a non-matching
        /// parent P with a matching leaf C leaves C visible and highlighted, and P visible and
        /// expanded so that C shows. Highlights are cleared by ResetFilter.
        /// </summary>
        private bool UpdateMatchesRecursive(ITreeNodesCollection<ITreeNode> nodes, Predicate<ITreeNode> predicate)
        {
            var resultVisible = false;
            foreach (var node in nodes)
            {
                var matches = predicate(node);
                if (matches)
                {
                    node.IsHighlighted = true;
                }
                var childMatches = node.Children != null && UpdateMatchesRecursive(node.Children, predicate);

                node.IsVisible = matches || childMatches;
                // A node is expanded only when a descendant matches; a matching node whose
                // children do not match stays collapsed.
                node.ShowChildren = node.IsVisible && node.HasChildren && childMatches;

                if (matches || childMatches)
                {
                    resultVisible = true;
                }
            }
            return resultVisible;
        }
        /// <summary>
        /// Visits all nodes, collapsed or not; ShowChildren is left as it is.
        /// </summary>
        private void ResetFilterRecursive(ITreeNodesCollection<ITreeNode> nodes)
        {
            foreach (var node in nodes)
            {
                node.IsVisible = true;
                node.IsHighlighted = false;
                if (node.Children != null)
                {
                    ResetFilterRecursive(node.Children);
                }
            }
        }

        /// <summary>
        /// A node's own match does not expand it; it is expanded only when some descendant matches,
        /// and it reports a hit upward if it matches or was expanded.
        /// </summary>
        private bool ExpandToNodesRecursive(ITreeNodesCollection<ITreeNode> nodes, Predicate<ITreeNode> predicate)
        {
            if (nodes == null)
            {
                return false;
            }
            var isAnyMatch = false;
            foreach (var node in nodes)
            {
                if (node.Children != null)
                {
                    node.ShowChildren = ExpandToNodesRecursive(node.Children, predicate);
                    if (node.ShowChildren)
                    {
                        isAnyMatch = true;
                    }
                }
                if (predicate(node))
                {
                    isAnyMatch = true;
                }
            }
            return isAnyMatch;
        }

        /// <summary>
        /// Callers detach row handlers beforehand, because this walk attaches them again and a
        /// second attach would make each change fire twice.
        /// </summary>
        private void RebuildPlainTree()
        {
            _treeItemsPlain.Clear();
            AddToPlainTreeRecursive(_sourceList);
            RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void AddToPlainTreeRecursive(ITreeNodesCollection<ITreeNode> nodes)
        {
            if (nodes == null)
            {
                return;
            }
            foreach (var node in nodes)
            {
                _treeItemsPlain.Add(node);
                InitializeTreeItem(node);
                if (node.Children != null && node.ShowChildren)
                {
                    AddToPlainTreeRecursive(node.Children);
                }
            }
        }

        #region IList<ITreeNode>, ICollection<ITreeNode>, IList, ICollection

        public IEnumerator<ITreeNode> GetEnumerator()
        {
            return _treeItemsPlain.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int Count
        {
            get { return _treeItemsPlain.Count; }
        }

        /// <summary>
        /// Matches by reference, scanning from the last row backward, and returns -1 when absent;
        /// OnCollectionChange and the ShowChildren handler use it to locate a parent row.
        /// </summary>
        public int IndexOf(ITreeNode item)
        {
            for (var i = _treeItemsPlain.Count - 1; i >= 0; i--)
            {
                if (ReferenceEquals(item, _treeItemsPlain[i]))
                {
                    return i;
                }
            }

            return -1;
        }

        public bool Contains(object value)
        {
            return _treeItemsPlain.Contains(value);
        }

        /// <summary>
        /// Unlike IndexOf(ITreeNode), this uses the list's default equality, and a value that is
        /// not a node throws on the cast.
        /// </summary>
        public int IndexOf(object value)
        {
            return _treeItemsPlain.IndexOf((ITreeNode)value);
        }

        /// <summary>
        /// The non-generic indexer reads rows; the typed indexer below throws.
        /// </summary>
        object IList.this[int index]
        {
            get => _treeItemsPlain[index];
            set => _treeItemsPlain[index] = (ITreeNode)value;
        }

        public void Add(ITreeNode item)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public bool Contains(ITreeNode item)
        {
            throw new NotSupportedException();
        }

        public void CopyTo(ITreeNode[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }

        public bool Remove(ITreeNode item)
        {
            throw new NotSupportedException();
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public void Insert(int index, ITreeNode item)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        public ITreeNode this[int index]
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public int Add(object value)
        {
            throw new NotSupportedException();
        }

        public void Insert(int index, object value)
        {
            throw new NotSupportedException();
        }

        public bool IsFixedSize
        {
            get { return false; }
        }

        public void Remove(object value)
        {
            throw new NotSupportedException();
        }

        public void CopyTo(Array array, int index)
        {
            throw new NotSupportedException();
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public object SyncRoot
        {
            get { return this; }
        }

        #endregion
    }

    /// <summary>
    /// Keeps one presenter and one CollectionViewSource for its lifetime, so every conversion
    /// through the same instance repoints that presenter and returns the same view.
    /// </summary>
    public class TreeViewToListPresenterConverter : BaseValueConverter
    {
        private readonly TreeViewToListPresenter _presenter;
        private readonly CollectionViewSource _collectionViewSource;

        public TreeViewToListPresenterConverter()
        {
            _presenter = new TreeViewToListPresenter();
            _collectionViewSource = new CollectionViewSource
            {
                Source = _presenter
            };
            // Rows with IsVisible false stay in the presenter but are hidden by the view; the
            // filter runs again on Refresh, which RefreshRequested triggers.
            _collectionViewSource.View.Filter = o => ((ITreeNode)o).IsVisible;
            _presenter.RefreshRequested += (o, e) => _collectionViewSource.View.Refresh();
        }

        public TreeViewToListPresenter Presenter
        {
            get { return _presenter; }
        }

        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value);
        }

        public ICollectionView Convert(object treeViewCollection)
        {
            // A direct cast: null gives a null view, and any other type throws
            // InvalidCastException.
            var originalTreeViewItems = (ITreeNodesCollection<ITreeNode>)treeViewCollection;
            if (originalTreeViewItems == null)
            {
                return null;
            }
            _presenter.SetSourceList(originalTreeViewItems);
            // Runs the IsVisible filter over the rows of the new source.
            _collectionViewSource.View.Refresh();
            return _collectionViewSource.View;
        }

        /// <summary>
        /// Descriptions are appended to those already on the view; a null argument adds nothing,
        /// and another type throws on the cast.
        /// </summary>
        public void AddGroupDescriptions(object groupDescriptions)
        {
            var propertyGroupDescriptions = (IList<PropertyGroupDescription>)groupDescriptions;
            if (propertyGroupDescriptions == null)
            {
                return;
            }
            foreach (var description in propertyGroupDescriptions)
            {
                _collectionViewSource.View.GroupDescriptions.Add(description);
            }
        }

        public void ClearGroupDescriptions()
        {
            _collectionViewSource.View.GroupDescriptions.Clear();
        }

        /// <summary>
        /// Keeps the source and rebuilds the rows from it through ClearTreeItems, instead of
        /// leaving them empty.
        /// </summary>
        public void Clear()
        {
            _presenter.ClearTreeItems();
        }
    }
}
