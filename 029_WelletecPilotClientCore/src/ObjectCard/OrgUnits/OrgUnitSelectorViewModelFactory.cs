/*
 * Builds the working org-unit selector. Create passes the context, the existing executor items,
 * the attribute configuration and the root id straight to OrgUnitSelectorViewModel. It then sets
 * TitleCore to the attribute title through an object initializer, so the title is assigned after
 * the constructor has finished.
 */
using System.Collections.Generic;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgUnitsSelector;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits
{
    public class OrgUnitSelectorViewModelFactory : IOrgUnitSelectorViewModelFactory
    {
        public IOrgUnitSelectorViewModel Create(IContextWrapper context,
            IEnumerable<OrgUnitItemInfo> existingExecutorItems, OrgUnitAttributeConfiguration attributeConfiguration,
            string attributeTitle, int rootId = 0)
        {
            var viewModel = new OrgUnitSelectorViewModel(context, existingExecutorItems, attributeConfiguration, rootId)
            {
                TitleCore = attributeTitle
            };
            return viewModel;
        }
    }
}
