/*
 * Moves each targeted object's system state to NewState when its current state is listed in
 * OldStates and differs from NewState. InRecycleBin is applied through MoveToRecycleBin, and every
 * other state through SetState on the edited object. Both settings are read from the activity's
 * parameters on first access and cached.
 */
using Welletec.Pilot.Automation;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.AutomationScripts.Activities
{
    public class SetSystemStateValue: AutomationActivity
    {
        private IEnumerable<ObjectState> _oldStates;
        /// <summary>
        /// Nullable so that the ?? caching works for the enum value type.
        /// </summary>
        private ObjectState? _newState;

        public IEnumerable<ObjectState> OldStates => _oldStates ?? 
            (_oldStates = AutomationEntityHelpers.GetCollectionOf<ObjectState>(this, AutomationParams.OldStates));
        public ObjectState NewState => _newState ?? 
            (_newState = AutomationEntityHelpers.GetValue<ObjectState>(this, AutomationParams.NewState)).Value;

        public override async Task RunAsync(IModifierBase modifier, IModifierBackend backend, IAutomationEventContext context, IAutomationServiceProvider automationServiceProvider, TriggerType triggerType)
        {
            var objectsToExecute = await context.GetObjectsToExecuteAsync(backend, this);
            foreach (var obj in objectsToExecute)
            {
                // The inequality check keeps objects already in the new state from being edited
                // again, even if OldStates also lists that state.
                if (obj.StateInfo.State != NewState && OldStates.Contains(obj.StateInfo.State))
                {
                    if (NewState == ObjectState.InRecycleBin)
                        modifier.MoveToRecycleBin(obj.Id, null);
                    else
                        modifier.EditObject(obj).SetState(NewState);
                }
            }
        }
    }
}
