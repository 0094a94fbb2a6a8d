/*
 * When a task root context object's next-task state moves into the revoked state, walks its
 * subtree depth-first and calls the base RevokeNextTask on each object. Where that call succeeds
 * on a stage, it starts the next stage. The _rule delegate decides which transitions
 * RevokeNextTask may use, and ProcessAsync rebuilds it on every call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.AutomationScripts
{
    public class NextTaskAutoRevokeProcessor : TaskProcessorBase
    {
        /// <summary>
        /// Set by each ProcessAsync call and read throughout the recursive walk that call starts.
        /// </summary>
        private Func<INTransition, IReadOnlyDictionary<string, DValue>, INPerson, bool> _rule;

        public NextTaskAutoRevokeProcessor(TypeCache types, IModifierBackend backend, IModifierBase modifier, IAutomationServiceProvider automationServiceProvider)
            : base(types, backend, modifier, new Dictionary<string, string>(), automationServiceProvider)
        {
        }

        public async Task ProcessAsync(INChange change, bool allowAllTransitions = false)
        {
            // With allowAllTransitions every transition is accepted; otherwise a TransitionManager
            // built on the base class's state loader checks each transition against the attributes
            // and person.
            if (allowAllTransitions)
                _rule = (transition, values, arg3) => true;
            else
            {
                var transitionManager = new TransitionManager(_stateDataLoader);
                _rule = (transition, attributes, person) => transitionManager.IsTransitionAvailable(transition, attributes, person);
            }

            // A change with no Old, or on an object of another type, never cascades.
            if (change.Old == null || !_types.IsTaskRootContextType(change.New.TypeId))
                return;

            var oldState = change.Old.GetNextTaskState();
            var newState = change.New.GetNextTaskState();
            if (oldState == newState)
                return;

            // startNext is false when the previous state was NONE, so revoking a task that never
            // started starts no next stage.
            if (newState.Equals(SystemStates.TASK_REVOKED_STATE_ID))
                await TryAutoRevokeChildrenRecursiveAsync(change.New, oldState != SystemStates.NONE_STATE_ID);
        }

        private async Task TryAutoRevokeChildrenRecursiveAsync(INObject obj, bool startNext)
        {
            // obj is passed by ref, so the children below are read from whatever object
            // RevokeNextTask leaves in it.
            var isNextTaskRevoked = RevokeNextTask(ref obj, _rule);
            if(isNextTaskRevoked && startNext && IsStage(obj))
            {
                await StartNextStageAsync(obj);
            }
            foreach (var child in obj.Children)
            {
                // Each child is reloaded from the backend and awaited before the next, so siblings
                // are processed one at a time.
                var childObject = await _backend.GetObjectAsync(child.ObjectId);
                await TryAutoRevokeChildrenRecursiveAsync(childObject, startNext);
            }
        }
    }
}
