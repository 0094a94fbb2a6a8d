/*
 * Builds the change for a workflow stage and adds tasks under it. A stage takes its order from the
 * count the caller passes and starts in the none state. CreateNewStage wraps the object's Dto as
 * the New state and turns on parent autocompletion. AddTask creates each task through the workflow
 * modifier with this stage's id and makes the current person's main position the initiator.
 */
namespace Welletec.Pilot.DataModifier.NextTasks.ChangeBuilders
{
    using System;
    using Welletec.Pilot.Core;
    using Welletec.Pilot.DataClasses;

    internal class StageChangeBuilder : CommonChangeBuilder, IStageChangeBuilder
    {
        private readonly IModifierBackend _backend;
        private readonly IWorkflowModifier _modifier;
        private readonly Guid _stageId;

        /// <summary>
        /// Protected, so callers outside subclasses create stages through CreateNewStage.
        /// </summary>
        protected StageChangeBuilder(int stageCount, INObject obj, DChange change, IWorkflowModifier modifier, IModifierBackend backend)
            : base(obj, change, modifier)
        {
            _modifier = modifier;
            // Captured once so that every AddTask call links its task to this stage.
            _stageId = obj.Id;
            _backend = backend;
            SetAttribute("order", stageCount);
            SetAttribute("state", SystemStates.NONE_STATE_ID);
        }

        /// <summary>
        /// Returns the task's builder rather than this one, so further chained calls apply to the
        /// task; the task is also set to autocomplete its parent.
        /// </summary>
        public INextTaskChangeBuilder AddTask(Guid taskId, INType type, int executorPosition)
        {
            var initiatorPosition = _backend.CurrentPerson().MainPosition();
            var task = _modifier.CreateTask(taskId, type, _stageId);
            task.SetExecutor(executorPosition);
            task.SetInitiator(initiatorPosition);
            task.SetAutocompleteParent(true);
            return task;
        }

        public static IStageChangeBuilder CreateNewStage(
            int stageCount,
            INObject obj,
            IWorkflowModifier modifier,
            IModifierBackend backend)
        {
            var change = new DChange() { New = obj.Dto };
            var builder = new StageChangeBuilder(stageCount, obj, change, modifier, backend);
            builder.SetAutocompleteParent(true);
            return builder;
        }

        public IStageChangeBuilder SetInitiator(int positionId)
        {
            SetAttribute("initiator", new DValue { ArrayIntValue = new[] { positionId } });
            return this;
        }
    }
}
