/*
 * Starts the next task on a task root context object whose next-task state is still NONE. The
 * object must either be top-level or be a non-stage child of a parent that has already left NONE.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.AutomationScripts
{
    internal class NextTaskAutoStartProcessor : TaskProcessorBase
    {
        public NextTaskAutoStartProcessor(TypeCache types, IModifierBackend backend, IModifierBase modifier, IAutomationServiceProvider automationServiceProvider)
            : base(types, backend, modifier, new Dictionary<string, string>(), automationServiceProvider)
        {
        }

        public async Task ProcessAsync(INChange change)
        {
            if (!_types.IsTaskRootContextType(change.New.TypeId))
                return;

            var state = change.New.GetNextTaskState();
            // Objects that already have a state are skipped.
            if (state != SystemStates.NONE_STATE_ID)
                return;

            if (await ShouldStartAsync(change))
            {
                // The object is reloaded by Id from the backend rather than taken from the change
                // snapshot before StartNextTaskAsync runs.
                var toStart = await _backend.GetObjectAsync(change.New.Id);
                (_, toStart) = await StartNextTaskAsync(toStart);
            }
        }

        private async Task<bool> ShouldStartAsync(INChange change)
        {
            // Guid.Empty as ParentId marks a root, which always qualifies.
            if (change.New.ParentId == Guid.Empty)
                return true;

            // Stages that have a parent are never started here.
            if (IsStage(change.New))
                return false;

            var parent = await _backend.GetObjectAsync(change.New.ParentId);
            // A child qualifies only once its parent has left the NONE state.
            return parent.GetNextTaskState() != SystemStates.NONE_STATE_ID;
        }
    }
}
