/*
 * Allows the inherited state change only for objects whose department attribute lists an org unit
 * of kind Department. ShouldMakeTransition returns false when the attribute is missing or its
 * array is null or empty. It checks ids in order and also returns false as soon as it meets an id
 * missing from the backend's org units, even if a later id is a department. Example: with 9 a
 * department and 5 unknown, [9,5] allows the move but [5,9] blocks it.
 */
using Welletec.Pilot.Automation;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using System.Threading.Tasks;

namespace Welletec.Pilot.AutomationScripts.Activities
{
    public class SetStateAttributeValueIfDepartment : SetStateAttributeValue
    {
        private string _departmentAttributeName;

        public string DepartmentAttributeName => _departmentAttributeName ??
                (_departmentAttributeName = AutomationEntityHelpers.GetValue<string>(this, AutomationParams.DepartmentAttributeName));

        protected override Task<bool> ShouldMakeTransitionAsync(INObject obj, INObject sourceObject, IModifierBackend backend, INPerson initiatingPerson, TriggerType triggerType)
        {
            // The check is synchronous, so its result is wrapped in a completed task.
            return Task.FromResult(ShouldMakeTransition(obj, sourceObject, backend, initiatingPerson, triggerType));
        }

        protected bool ShouldMakeTransition(INObject obj, INObject sourceObject, IModifierBackend backend, INPerson initiatingPerson, TriggerType triggerType)
        {
            if (!obj.Attributes.TryGetValue(DepartmentAttributeName, out var targetDepartment))
            {
                return false;
            }

            var organizationUnitIds = targetDepartment.ArrayIntValue ?? System.Array.Empty<int>();
            var allOrgUnits = backend.GetOrganisationUnits();

            foreach (var orgUnitId in organizationUnitIds)
            {
                if (!allOrgUnits.TryGetValue(orgUnitId, out var orgUnit))
                {
                    return false;
                }
                if (orgUnit.Kind == OrgUnitKind.Department)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
