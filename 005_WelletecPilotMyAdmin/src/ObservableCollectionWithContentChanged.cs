/*
 * Extends ObservableCollection so that a property change on any contained item is re-raised
 * through the ItemChanged event, with the item as sender. The constructors hook items already
 * present, and collection-change notifications then keep handlers in step as items come and go.
 * Clearing is handled separately.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Welletec.Pilot.MyAdmin
{
    public class ObservableCollectionWithContentChanged<T> : ObservableCollection<T>
        where T : INotifyPropertyChanged
    {
        public ObservableCollectionWithContentChanged(IEnumerable<T> initialData)
            : base(initialData)
        {
            Init();
        }

        public ObservableCollectionWithContentChanged()
        {
            Init();
        }

        private void Init()
        {
            foreach (var item in Items)
                item.PropertyChanged += ItemOnPropertyChanged;
            CollectionChanged += ObservableCollection_OnCollectionChanged;
        }

        private void ObservableCollection_OnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // A Replace notification fills both lists, so the incoming item gains the handler and
            // the outgoing one loses it.
            if (e.NewItems != null)
                foreach (var newItem in e.NewItems)
                {
                    if(newItem != null)
                        ((T)newItem).PropertyChanged += ItemOnPropertyChanged;
                }

            if (e.OldItems != null)
                foreach (var oldItem in e.OldItems)
                {
                    if(oldItem != null)
                        ((T)oldItem).PropertyChanged -= ItemOnPropertyChanged;
                }
        }

        protected override void ClearItems()
        {
            // Handlers are removed here before the base call empties the list, because the Reset
            // notification that Clear raises carries no old items.
            foreach (var item in Items)
            {
                if (item != null)
                    item.PropertyChanged -= ItemOnPropertyChanged;
            }
            base.ClearItems();
        }

        private void ItemOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ItemChanged?.Invoke(sender, e);
        }

        public event PropertyChangedEventHandler ItemChanged;
    }
}
