/*
 * Declares a factory and the view model it builds. Create takes a context wrapper, the existing
 * executor items, the attribute configuration and title, and an optional root id. The result
 * exposes its executors as item view models.
 */
using System.Collections.Generic;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Collections;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits
{
    public interface IOrgUnitSelectorViewModelFactory
    {
        IOrgUnitSelectorViewModel Create(
            IContextWrapper context,
            IEnumerable<OrgUnitItemInfo> existingExecutorItems, 
            OrgUnitAttributeConfiguration attributeConfiguration, 
            string attributeTitle, 
            int rootId = 0
            );
    }

    public interface IOrgUnitSelectorViewModel
    {
        IEnumerable<IOrgUnitItemViewModel> Executors { get; }
    }
}
