/*
 * Builds the organisation-unit selector view model for an object card attribute. It passes the
 * context, existing executor items, configuration and root id straight through, and uses the
 * attribute title as the fallback title.
 */
using Welletec.Pilot.Client.Dialogs.PositionsSelector.OrgUnitItem;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Items;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;
using System.Collections.Generic;

namespace Welletec.Pilot.Client.Controls.ObjectCard.OrgUnits
{
    public class OrgUnitSelectorViewModelFactory : IOrgUnitSelectorViewModelFactory
    {
        public IOrgUnitSelectorViewModel Create(IContextWrapper context, IEnumerable<OrgUnitItemInfo> existingExecutorItems, OrgUnitAttributeConfiguration attributeConfiguration, string attributeTitle, int rootId = 0)
        {
            // TitleCore is only the fallback, because Title prefers the configuration's
            // DialogCaption whenever it is set.
            return new OrgUnitSelectorViewModel(context, existingExecutorItems, attributeConfiguration, rootId)
            {
                TitleCore = attributeTitle
            };
        }
    }
}
