/*
 * Turns attribute settings into the flags that control which org-structure nodes can be checked
 * and whether the groups branch is shown. A new instance allows positions, departments and groups
 * until a constructor or Default changes them.
 */
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector.OrgStructure;
using Welletec.Pilot.DataClasses.Configuration;

namespace Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.PositionsSelector
{
    public class PositionSelectorConfig : INodeSelectionConfig
    {
        /// <summary>
        /// Each read builds a fresh instance, so a caller that changes it does not affect others.
        /// Groups are hidden and departments are not checkable, while positions keep their default
        /// of checkable.
        /// </summary>
        public static PositionSelectorConfig Default => new PositionSelectorConfig
        {
            ShowGroups = false,
            IsDepartmentCheckable = false
        };

        public bool IsPositionCheckable { get; set; } = true;
        public bool IsDepartmentCheckable { get; set; } = true;
        public bool ShowGroups { get; set; } = true;

        public PositionSelectorConfig()
        {
        }

        /// <summary>
        /// AllowPersons sets whether positions can be checked, AllowDepartments sets departments,
        /// and AllowGroups sets ShowGroups, which BuildOrgStructure uses to decide whether to add
        /// the groups branch.
        /// </summary>
        public PositionSelectorConfig(OrgUnitAttributeConfiguration attributeConfiguration)
        {
            IsPositionCheckable = attributeConfiguration.AllowPersons;
            IsDepartmentCheckable = attributeConfiguration.AllowDepartments;
            ShowGroups = attributeConfiguration.AllowGroups;
        }
    }
}
