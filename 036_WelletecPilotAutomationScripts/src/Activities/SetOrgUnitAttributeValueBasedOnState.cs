/*
 * For each object the automation targets, reads a user state stored as a Guid in one attribute,
 * looks up that state's name in a configured map from state name to attribute names, and writes
 * the distinct integers held in those attributes into a target attribute. The three configuration
 * values are read from the activity's parameters on first access and cached in the fields. Objects
 * whose type is not in the type cache, or that lack the state attribute or its Guid, are left
 * unchanged, as are objects whose state name has no list in the map.
 */
using Welletec.Pilot.Automation;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.AutomationScripts.Activities
{
    public class SetOrgUnitAttributeValueBasedOnState: AutomationActivity
    {
        private string _attributeName;
        private string _targetAttributeName;
        private Dictionary<string, List<string>> _stateToOrgUnitConfig;

        public string AttributeName => _attributeName 
            ?? (_attributeName = AutomationEntityHelpers.GetValue<string>(this, AutomationParams.AttributeName));
        public string TargetAttributeName => _targetAttributeName
            ?? (_targetAttributeName = AutomationEntityHelpers.GetValue<string>(this, AutomationParams.TargetAttributeName));
        /// <summary>
        /// Unlike the two string settings, this map is what makes an object eligible: a state name
        /// missing from its keys means no write for that object.
        /// </summary>
        public Dictionary<string, List<string>> StateToOrgUnitConfig => _stateToOrgUnitConfig ??
                                                                (_stateToOrgUnitConfig = AutomationEntityHelpers.GetSetOf<string>(this, AutomationParams.StateToOrgUnitConfig));

        public async override Task RunAsync(IModifierBase modifier, IModifierBackend backend, IAutomationEventContext context, IAutomationServiceProvider automationServiceProvider, TriggerType triggerType)
        {
            var objectsToExecute = await context.GetObjectsToExecuteAsync(backend, this);
            var metadata = backend.GetMetadata();
            var typesCache = TypesCache.GetTypeCache(metadata);

            foreach (var obj in objectsToExecute)
            {
                var type = typesCache.ById(obj.TypeId);
                if (type == null)
                    continue;

                if (obj.Attributes.ContainsKey(AttributeName))
                {
                    if (!obj.Attributes[AttributeName].GuidValue.HasValue)
                        continue;

                    var currentStateId = obj.Attributes[AttributeName].GuidValue.Value;
                    // Unlike the checks around it, this lookup throws when no user state in the
                    // metadata has the id, so the run stops instead of skipping the object.
                    var currentState = metadata.UserStates.First(x => x.Id == currentStateId);
                    if (!StateToOrgUnitConfig.ContainsKey(currentState.Name))
                        continue;

                    var orgUnitAttributeNames = StateToOrgUnitConfig[currentState.Name];
                    // A key mapped to a null list is treated like a missing key.
                    if (orgUnitAttributeNames == null)
                        continue;

                    // Listed names the object lacks are ignored, and attributes with a null value
                    // or null array add nothing; for example, with a=[1,2] and b=[2,3], the list
                    // [a,b] gives [1,2,3].
                    var positionsUnion = obj.Attributes.Where(x => orgUnitAttributeNames.Contains(x.Key))
                        .SelectMany(x => x.Value?.ArrayIntValue ?? Array.Empty<int>())
                        .Distinct()
                        .ToArray();

                    // The write happens even when the union is empty, so the target attribute can
                    // be set to an empty array.
                    modifier.EditObject(obj)
                        .SetAttribute(TargetAttributeName, positionsUnion);
                }
            }
        }
    }
}
