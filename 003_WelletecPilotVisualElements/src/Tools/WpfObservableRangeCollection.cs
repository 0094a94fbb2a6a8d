using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// The collection of list rows that 005's IdP import fills and hands to its view: an
    /// ObservableCollection under the name it uses. InsertRange (038's locked files tab) adds a
    /// batch with one change notification.
    /// </summary>
    public class WpfObservableRangeCollection<T> : ObservableCollection<T>
    {
        public void InsertRange(int index, IEnumerable<T> items)
        {
            CheckReentrancy();
            foreach (var item in items)
                Items.Insert(index++, item);

            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Replaces the whole content with one reset notification (005's AD import list).
        /// </summary>
        public void ReplaceAll(IEnumerable<T> items)
        {
            Items.Clear();
            InsertRange(0, items);
        }

        /// <summary>
        /// Appends the items with one reset notification (038's task lists add loaded tasks so).
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            InsertRange(Count, items);
        }

        /// <summary>
        /// Removes the items with one reset notification; items not in the collection are skipped.
        /// </summary>
        public void RemoveRange(IEnumerable<T> items)
        {
            CheckReentrancy();
            foreach (var item in items)
                Items.Remove(item);

            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
