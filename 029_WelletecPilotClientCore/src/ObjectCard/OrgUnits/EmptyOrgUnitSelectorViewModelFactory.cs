/*
 * Supplies a selector that never has executors: Create ignores every argument and returns a new
 * EmptyOrgUnitSelectorViewModel, whose Executors is an empty list with nothing in this code to
 * fill it.
 */
using System.Collections.Generic;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits
{
    public class EmptyOrgUnitSelectorViewModelFactory : IOrgUnitSelectorViewModelFactory
    {
        public IOrgUnitSelectorViewModel Create(IContextWrapper context,
            IEnumerable<OrgUnitItemInfo> existingExecutorItems, OrgUnitAttributeConfiguration attributeConfiguration,
            string attributeTitle, int rootId = 0)
        {
            return new EmptyOrgUnitSelectorViewModel();
        }
    }

    public class EmptyOrgUnitSelectorViewModel : IOrgUnitSelectorViewModel
    {
        /// <summary>
        /// Each instance gets its own list, so callers always see an empty sequence and never null.
        /// </summary>
        public IEnumerable<IOrgUnitItemViewModel> Executors { get; } = new List<IOrgUnitItemViewModel>();
    }
}
