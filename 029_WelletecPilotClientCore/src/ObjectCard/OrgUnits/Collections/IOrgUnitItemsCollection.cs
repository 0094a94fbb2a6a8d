/*
 * Declares an observable list of org-unit items with add, remove, clear and count, plus a change
 * event separate from the collection's own notifications.
 */
using System;
using System.Collections.ObjectModel;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items;

namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Collections
{
    public interface IOrgUnitItemsCollection
    {
        event EventHandler OrgUnitItemsChanged;
        ObservableCollection<IOrgUnitItemBase> OrgUnitItems { get; }
        void AddOrgUnitItem(IOrgUnitItemBase item);
        void Remove(IOrgUnitItemBase item);
        void Clear();
        int Count { get; }
    }
}
