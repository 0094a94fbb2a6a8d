using System;
using System.Collections.ObjectModel;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items;

namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Collections
{
    /// <summary>
    /// The item store an org-unit list uses when it is given none: the items in the order they
    /// were added. Every add, remove or clear raises OrgUnitItemsChanged.
    /// </summary>
    public class OrgUnitItemsCollection : IOrgUnitItemsCollection
    {
        public event EventHandler OrgUnitItemsChanged;

        public ObservableCollection<IOrgUnitItemBase> OrgUnitItems { get; } = new ObservableCollection<IOrgUnitItemBase>();

        public int Count => OrgUnitItems.Count;

        public void AddOrgUnitItem(IOrgUnitItemBase item)
        {
            OrgUnitItems.Add(item);
            OrgUnitItemsChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Remove(IOrgUnitItemBase item)
        {
            // An item that is not in the store changes nothing and raises nothing.
            if (OrgUnitItems.Remove(item))
                OrgUnitItemsChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Clear()
        {
            OrgUnitItems.Clear();
            OrgUnitItemsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
