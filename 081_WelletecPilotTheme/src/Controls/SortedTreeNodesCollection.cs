using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Welletec.Pilot.Theme.Tools;

namespace Welletec.Pilot.Theme.Controls
{
    /// <summary>
    /// Keeps nodes ordered by one or more comparers, applied in turn for ties, and moves a node
    /// when it reports that a sort property changed.
    /// </summary>
    public class SortedTreeNodesCollection<T> : TreeNodesCollectionBase<T> where T : class, ITreeNode, INotifySortPropertyChanged
    {
        private readonly AggregateComparer<T> _aggregateComparer = new AggregateComparer<T>();
        private bool _isInnerListUpdateNeeded;

        public SortedTreeNodesCollection(T parent, IComparer<T> comparer) : base(parent)
        {
            _aggregateComparer.Add(comparer);
        }

        public void SetSortComparer(IComparer<T> comparer)
        {
            _aggregateComparer.Clear();
            _aggregateComparer.Add(comparer);
            // With a single comparer a node that is still in order is left in place.
            _isInnerListUpdateNeeded = false;
            Resort();
        }

        public void SetSortComparers(IEnumerable<IComparer<T>> comparers)
        {
            _aggregateComparer.Clear();
            _aggregateComparer.AddRange(comparers);
            // With several comparers a node that is still in order is reinserted at the same
            // index, so views get a Remove and Add pair.
            _isInnerListUpdateNeeded = true;
            Resort();
        }

        public void Resort()
        {
            _innerList.Sort(_aggregateComparer);
            // Sorting moves many items, so one Reset is raised in place of per-item moves.
            NotifyOfCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Inserts at the sorted position and returns that index.
        /// </summary>
        public override int Add(T item)
        {
            var index = -1;
            // With no comparers the item is not inserted and -1 is returned.
            if (_aggregateComparer.IsEmpty)
            {
                return index;
            }

            if (_aggregateComparer.Comparers.Count() == 1)
            {
                // A complemented result is the insertion point; an equal item gives its index, so
                // the new item goes before it.
                var searchResult = SimpleBinarySearch(this, 0, Count, item, _aggregateComparer.Comparers.First());
                index = searchResult >= 0 ? searchResult : ~searchResult;
            }
            else
            {
                if (!_innerList.Any())
                {
                    index = 0;
                }
                else
                {
                    // Narrows the range comparer by comparer to the run of items equal to the new
                    // one under every comparer so far. Those bounds are inclusive, so length holds
                    // the last index.
                    var startIndex = 0;
                    var length = Count - 1;
                    foreach (var comparer in _aggregateComparer.Comparers)
                    {
                        var firstItemIndex = LeftBinarySearch(this, startIndex, length - startIndex + 1, item, comparer);

                        var lastItemIndex = RightBinarySearch(this, startIndex, length - startIndex + 1, item, comparer);

                        // No equal item under this comparer: the binary search within the current
                        // run gives the position, and both bounds become -1 to skip the end-of-run
                        // rule below.
                        if (firstItemIndex == -1 && lastItemIndex == -1)
                        {
                            var searchResult = SimpleBinarySearch(this, startIndex, length - startIndex + 1, item, comparer);
                            index = searchResult >= 0 ? searchResult : ~searchResult;

                            startIndex = firstItemIndex;
                            length = lastItemIndex;
                            break;
                        }

                        startIndex = firstItemIndex;
                        length = lastItemIndex;
                    }

                    // Equal under every comparer: the item goes after the last equal one, so the
                    // order among equals follows insertion order.
                    if (startIndex != -1 && length != -1)
                    {
                        index = length + 1;
                    }
                }
            }

            _innerList.Insert(index, item);
            item.Parent = Parent;
            NotifyOfCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));

            // Subscribes after the insert so later sort-key changes can move the node.
            item.SortPropertyChanged += OnSortPropertyChanged;

            return index;
        }

        public override void RemoveAt(int index)
        {
            var itemToRemove = this[index];
            _innerList.RemoveAt(index);
            itemToRemove.Parent = null;
            NotifyOfCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, itemToRemove, index));

            // Unsubscribes so a removed node no longer moves within this collection.
            itemToRemove.SortPropertyChanged -= OnSortPropertyChanged;
        }

        private void OnSortPropertyChanged(object sender, System.EventArgs e)
        {
            var item = (T)sender;
            var itemIndex = IndexOf(item);
            if (itemIndex == -1)
                return;

            // The item is in order if it is not less than its left neighbour and not greater than
            // its right one; both ends count as in order.
            var rightIfAny = itemIndex == 0 || _aggregateComparer.Compare(this[itemIndex - 1], item) <= 0;
            var leftIfAny = itemIndex == Count - 1 || _aggregateComparer.Compare(item, this[itemIndex + 1]) <= 0;
            if (rightIfAny && leftIfAny)
            {
                if (_isInnerListUpdateNeeded)
                {
                    // Remove unsubscribes the handler, so it is added back after the insert at the
                    // same index.
                    Remove(item);
                    _innerList.Insert(itemIndex, item);
                    item.Parent = Parent;
                    NotifyOfCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, itemIndex));
                    item.SortPropertyChanged += OnSortPropertyChanged;
                }
                return;
            }

            // Out of order: removes and reinserts through Add to find the new sorted position.
            Remove(item);
            Add(item);
        }

        public override T this[int index]
        {
            get { return _innerList[index]; }
            // Setting by index is blocked, because the sort decides positions.
            set { throw new System.NotSupportedException(); }
        }

        /// <summary>
        /// Inserting at a chosen index is blocked for the same reason; Add is the only way in.
        /// </summary>
        public override void Insert(int index, T item)
        {
            throw new System.NotSupportedException();
        }

        #region BinarySearch

        /// <summary>
        /// Searches a range of elements in the sorted <see cref="IList{TItem}"/> for an element using the specified comparer and returns the zero-based index of the element.
        /// </summary>
        /// <param name="list"/>
        /// <param name="index"><see cref="int"/> The zero-based starting index of the range to search.</param>
        /// <param name="length"><see cref="int"/> The length of the range to search.</param>
        /// <param name="value">The value to locate.</param>
        /// <param name="comparer">The comparer to use when comparing elements.</param>
        /// <returns><see cref="int"/> The zero-based index of the element, if found; otherwise the bitwise complement of the index at which it should be inserted.</returns>
        public static int SimpleBinarySearch<TItem>(IList<TItem> list, int index, int length, TItem value, IComparer<TItem> comparer)
        {
            var low = index;
            var high = index + length - 1;
            while (low <= high)
            {
                // Shifting by one halves the gap without the overflow low + high could cause. The
                // shift binds after the subtraction.
                var mid = low + (high - low >> 1);
                var compareResult = comparer.Compare(list[mid], value);

                if (compareResult == 0)
                    return mid;

                if (compareResult < 0)
                {
                    low = mid + 1;
                    continue;
                }
                high = mid - 1;
            }
            // The complement of low is negative and marks where the value would be inserted; an
            // empty range gives ~index.
            return ~low;
        }

        /// <summary>
        /// Searches a range of elements in the sorted <see cref="IList{TItem}"/> for an element using the specified comparer and returns the zero-based index of the first element.
        /// </summary>
        /// <param name="list"/>
        /// <param name="index"><see cref="int"/> The zero-based starting index of the range to search.</param>
        /// <param name="length"><see cref="int"/> The length of the range to search.</param>
        /// <param name="value">The value to locate.</param>
        /// <param name="comparer">The comparer to use when comparing elements.</param>
        /// <returns><see cref="int"/> The zero-based index of the first matching element, or -1 if it is not found</returns>
        public static int LeftBinarySearch<TItem>(IList<TItem> list, int index, int length, TItem value, IComparer<TItem> comparer)
        {
            int low = index;
            int high = index + length - 1;
            int result = -1;
            while (low <= high)
            {
                int mid = low + (high - low >> 1);
                int compareResult = comparer.Compare(list[mid], value);
                if (compareResult == 0)
                {
                    result = mid;
                    // Keeps searching to the left so the first of several equal items is found.
                    high = mid - 1;
                }
                else if (compareResult < 0)
                {
                    low = mid + 1;
                }
                else
                {
                    high = mid - 1;
                }
            }
            return result;
        }

        /// <summary>
        /// Searches a range of elements in the sorted <see cref="IList{TItem}"/> for an element using the specified comparer and returns the zero-based index of the last element
        /// </summary>
        /// <param name="list"/>
        /// <param name="index"><see cref="int"/> The zero-based starting index of the range to search.</param>
        /// <param name="length"><see cref="int"/> The length of the range to search.</param>
        /// <param name="value">The value to locate.</param>
        /// <param name="comparer">The comparer to use when comparing elements.</param>
        /// <returns><see cref="int"/> The zero-based index of the last matching element, or -1 if it is not found</returns>
        public static int RightBinarySearch<TItem>(IList<TItem> list, int index, int length, TItem value, IComparer<TItem> comparer)
        {
            var low = index;
            var high = index + length - 1;
            var result = -1;
            while (low <= high)
            {
                var mid = low + (high - low >> 1);
                var compareResult = comparer.Compare(list[mid], value);

                if (compareResult == 0)
                {
                    result = mid;
                    // Keeps searching to the right so the last of several equal items is found.
                    low = mid + 1;
                }
                else if (compareResult < 0)
                {
                    low = mid + 1;
                }
                else
                {
                    high = mid - 1;
                }
            }
            return result;
        }

        #endregion

    }
}
