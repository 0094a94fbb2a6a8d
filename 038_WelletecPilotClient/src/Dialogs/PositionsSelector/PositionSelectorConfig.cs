/*
 * Tells the tree which kinds of node may be ticked and whether the groups branch is shown. A new
 * instance allows all three. Default allows ticking positions only and hides groups, and it builds
 * a fresh object on each read, so changing one copy does not affect other callers. The second
 * constructor copies the three permissions from an attribute configuration.
 */
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgStructure;

namespace Welletec.Pilot.Client.Dialogs.PositionsSelector
{
    public class PositionSelectorConfig : INodeSelectionConfig
    {
        public bool IsPositionCheckable { get; set; } = true;
        public bool IsDepartmentCheckable { get; set; } = true;

        public bool ShowGroups { get; set; } = true;

        public static PositionSelectorConfig Default => new PositionSelectorConfig { ShowGroups = false, IsDepartmentCheckable = false };

        public PositionSelectorConfig()
        {
            
        }

        public PositionSelectorConfig(OrgUnitAttributeConfiguration attributeConfiguration)
        {
            IsPositionCheckable = attributeConfiguration.AllowPersons;
            IsDepartmentCheckable = attributeConfiguration.AllowDepartments;
            ShowGroups = attributeConfiguration.AllowGroups;
        }
    }
}
