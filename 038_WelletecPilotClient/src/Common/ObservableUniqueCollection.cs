using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Welletec.Pilot.Client.Common
{
    /// <summary>
    /// An observable collection that holds each item once: an item equal (by the given comparer)
    /// to one already held is not added again.
    /// </summary>
    public class ObservableUniqueCollection<T> : ObservableCollection<T>
    {
        private readonly IEqualityComparer<T> _comparer;

        public ObservableUniqueCollection(IEqualityComparer<T> comparer)
        {
            _comparer = comparer ?? EqualityComparer<T>.Default;
        }

        protected override void InsertItem(int index, T item)
        {
            if (Items.Contains(item, _comparer))
                return;
            base.InsertItem(index, item);
        }
    }
}
