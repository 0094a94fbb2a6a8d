/*
 * Grants a configured access level on the target objects to the organisation units listed in the
 * source object's attributes. Configuration values are read on first use and cached in backing
 * fields. For each configured attribute that holds an int array, it checks every org unit id. An
 * id is used if it exists in the backend's organisation units and matches a configured kind, or
 * any kind when none is configured. Access rights on all target objects are then raised for that
 * unit.
 */
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Core;
using AccessLevel = Welletec.Pilot.DataClasses.AccessLevel;
using OrgUnitKind = Welletec.Pilot.DataClasses.OrgUnitKind;
using System.Collections.Generic;

namespace Welletec.Pilot.AutomationScripts.Activities
{
    public class SetAccessLevel : AutomationActivity
    {
        private AccessLevel? _accessLevel;
        private bool? _inheritable;
        private IEnumerable<string> _orgUnitAttrNames;
        private IEnumerable<OrgUnitKind> _orgUnitKinds;

        /// <summary>
        /// GetValue returns a non-nullable value, so after the first read the field is set and
        /// later reads skip the parameter lookup.
        /// </summary>
        public AccessLevel AccessLevel => (_accessLevel ?? (_accessLevel = this.GetValue<AccessLevel>(AutomationParams.AccessLevel))).GetValueOrDefault();

        public bool Inheritable => (_inheritable ?? (_inheritable = this.GetValue<bool>(AutomationParams.Inheritable))).GetValueOrDefault();

        public IEnumerable<string> OrgUnitAttrNames => _orgUnitAttrNames ?? (_orgUnitAttrNames = this.GetCollectionOf<string>(AutomationParams.OrgUnitAttributeNames));

        public IEnumerable<OrgUnitKind> OrgUnitKinds => _orgUnitKinds ?? (_orgUnitKinds = this.GetCollectionOf<OrgUnitKind>(AutomationParams.OrgUnitKinds));

        public override async Task RunAsync(IModifierBase modifier, IModifierBackend backend, IAutomationEventContext context, IAutomationServiceProvider automationServiceProvider, TriggerType triggerType)
        {
            var sourceObject = context.Source;

            var accessLevel = AccessLevel;
            var objectsToExecute = (await context.GetObjectsToExecuteAsync(backend, this)).ToList();
            var orgUnitsConfig = backend.GetOrganisationUnits();
            var kinds = OrgUnitKinds.ToList();
            
            foreach (var attr in OrgUnitAttrNames)
            {
                // Attributes that are absent, or that carry no int array, are skipped.
                if (!sourceObject.Attributes.TryGetValue(attr, out var value) || value?.ArrayIntValue == null)
                    continue;
                foreach (var orgUnitId in value.ArrayIntValue)
                {
                    // Ids missing from the organisation unit configuration are ignored. The id
                    // list is rebuilt for each matching unit, and each call is awaited before the
                    // next unit is handled.
                    if (orgUnitsConfig.TryGetValue(orgUnitId, out var orgUnitDefinition)
                        && (!kinds.Any() || kinds.Any(x => x == orgUnitDefinition.Kind)))
                        await AccessRightsHelper.ImproveAccessRightsAsync(
                            modifier,
                            backend,
                            objectsToExecute.Select(x => x.Id).ToList(),
                            orgUnitId,
                            accessLevel,
                            Inheritable);
                }
            }
        }
    }
}
