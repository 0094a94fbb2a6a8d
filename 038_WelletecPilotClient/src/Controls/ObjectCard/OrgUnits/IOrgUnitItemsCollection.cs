/*
 * Contract for the observable collection of org-unit entries shown by a list view model, with a
 * change event that the view model listens to.
 */
using System;
using System.Collections.ObjectModel;

namespace Welletec.Pilot.Client.Controls.ObjectCard.OrgUnits
{
    public interface IOrgUnitItemsCollection
    {
        event EventHandler OrgUnitItemsChanged;

        ObservableCollection<OrgUnitItemBase> OrgUnitItems { get; }
        
        void AddOrgUnitItem(OrgUnitItemBase item);

        void Remove(OrgUnitItemBase item);

        void Clear();

        int Count { get; }
    }
}
