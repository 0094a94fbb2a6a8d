/*
 * Moves targeted objects from any of several initial user states to one target state, where the
 * state is a Guid held in a named attribute. RunAsync gathers the context's targets and hands them
 * to SetStateAsync, which subclasses also call with object lists of their own.
 * ShouldMakeTransitionAsync is the hook subclasses override to veto a move for each object. A
 * change is written, with a history item, only when the transition manager lists a transition from
 * the current state to the target state.
 */
using Welletec.Pilot.Automation;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.AutomationScripts.Activities
{
    public class SetStateAttributeValue: AutomationActivity
    {
        private string _attributeName;
        private List<string> _ignoreIfAllInState;
        private string _toStateName;
        private List<string> _initialStatesNames;

        public string AttributeName => _attributeName ??
                                        (_attributeName = AutomationEntityHelpers.GetValue<string>(this, AutomationParams.AttributeName));
        public string ToStateName => _toStateName ??
                                     (_toStateName = AutomationEntityHelpers.GetValue<string>(this, AutomationParams.ToStateName));
        public List<string> InitialStatesNames => _initialStatesNames ??
                                          (_initialStatesNames = AutomationEntityHelpers.GetCollectionOf<string>(this, AutomationParams.InitialStateNames));
        public List<string> IgnoreIfAllInStates => _ignoreIfAllInState ??
                                                        (_ignoreIfAllInState = AutomationEntityHelpers.GetCollectionOf<string>(this, AutomationParams.IgnoreIfAllInStates));

        public async override Task RunAsync(IModifierBase modifier, IModifierBackend backend, IAutomationEventContext context, IAutomationServiceProvider automationServiceProvider, TriggerType triggerType)
        {
            var sourceObject = context.Source;
            var objectsToExecute = (await context.GetObjectsToExecuteAsync(backend, this)).ToList();
            await SetStateAsync(modifier, backend, context, triggerType, objectsToExecute, sourceObject);
        }

        protected async Task SetStateAsync(IModifierBase modifier, IModifierBackend backend, IAutomationEventContext context, TriggerType triggerType,
            List<INObject> objectsToExecute, INObject sourceObject)
        {
            var metadata = backend.GetMetadata();
            var dataLoader = new MetadataStateDataLoader(() => metadata);
            var transitionManager = new TransitionManager(dataLoader);

            // GetStateId maps names that have no user state to Guid.Empty instead of throwing.
            var statesFrom = InitialStatesNames.Select(x => GetStateId(dataLoader, x)).ToList();
            // The target state is resolved once per call; if its name is unknown, no object is
            // touched.
            var stateTo = dataLoader.GetUserState(ToStateName);
            if (stateTo == null)
                return;

            var types = TypesCache.GetTypeCache(metadata);

            foreach (var obj in objectsToExecute)
            {
                // Objects whose type id is not in the type cache are skipped.
                var type = types.ById(obj.TypeId);
                if (type == null)
                    continue;

                if (obj.Attributes.TryGetValue(AttributeName, out var attribute))
                {
                    var currentStateId = attribute.GuidValue;
                    if (currentStateId.HasValue && statesFrom.Contains(currentStateId.Value))
                    {
                        // The subclass hook runs only after the current state has matched, so its
                        // checks, which may load further objects, run only for candidates.
                        if (!await ShouldMakeTransitionAsync(obj, sourceObject, backend, context.InitiatingPerson, triggerType))
                            continue;

                        // The attribute definition on the type is what the transition manager
                        // needs, so an object whose type does not declare the attribute is skipped
                        // even though it holds a value.
                        var attr = type.Attributes.FirstOrDefault(x => x.Name == AttributeName);
                        if (attr == null)
                        {
                            continue;
                        }

                        // Any trigger that includes the Server flag considers every transition of
                        // the attribute; otherwise only those available to the initiating person,
                        // given the object's attributes, count.
                        var transitions = triggerType.HasFlag(TriggerType.Server) ? transitionManager.GetAllTransitions(currentStateId.Value, attr) :
                            transitionManager.GetAvailableTransitions(attr, obj.Attributes, context.InitiatingPerson);

                        // Example: current state A with initial states [A, B] and target C; the
                        // object moves to C only if some returned transition has StateTo equal to
                        // C's id.
                        if (transitions.Any(x => x.StateTo == stateTo.Id))
                        {
                            modifier.EditObject(obj)
                                .SetAttribute(AttributeName, stateTo.Id)
                                .SaveHistoryItem();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Default hook: every object whose state matches is allowed to move.
        /// </summary>
        protected virtual Task<bool> ShouldMakeTransitionAsync(INObject obj, INObject sourceObject, IModifierBackend backend, INPerson initiatingPerson, TriggerType triggerType)
        {
            return Task.FromResult(true);
        }

        private Guid GetStateId(MetadataStateDataLoader loader, string stateName)
        {
            var state = loader.GetUserState(stateName);
            if (state == null)
                return Guid.Empty;

            return state.Id;
        }
    }
}
