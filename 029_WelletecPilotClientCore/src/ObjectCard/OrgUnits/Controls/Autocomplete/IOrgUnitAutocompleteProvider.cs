/*
 * Declares one contract that turns an org-unit attribute configuration into a list of autocomplete
 * items.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Controls.Autocomplete
{
    public interface IOrgUnitAutocompleteProvider
    {
        List<OrgUnitItemAutocompleteItem> GetItems(Welletec.Pilot.DataClasses.Configuration.OrgUnitAttributeConfiguration attrConfiguration);
    }
}
