namespace Welletec.Pilot.DataModifier.NextTasks.ChangeBuilders
{
    using System;
    using Welletec.Pilot.DataClasses;

    /// <summary>
    /// Builds a workflow and numbers the stages added through it.
    /// </summary>
    internal class WorkflowChangeBuilder : CommonChangeBuilder, IWorkflowChangeBuilder
    {
        private readonly IWorkflowModifier _modifier;
        private readonly Guid _workflowId;
        private int _stageCount;

        private WorkflowChangeBuilder(INObject obj, DChange change, IWorkflowModifier modifier)
            : base(obj, change, modifier)
        {
            _modifier = modifier;
            _workflowId = obj.Id;
            // The counter starts at the stages the workflow already has, so stages added to an
            // edited workflow are numbered after them and a new workflow's from 1.
            _stageCount = obj.Children.Count;
        }

        public static WorkflowChangeBuilder CreateNewWorkflow(DObject obj, IWorkflowModifier modifier)
        {
            var change = new DChange() { New = obj };
            var builder = new WorkflowChangeBuilder(obj, change, modifier);
            // Only new workflows get the initial state. Edits keep whatever state they already
            // have.
            builder.SetAttribute("state", SystemStates.NONE_STATE_ID);
            return builder;
        }

        /// <summary>
        /// The caller supplies the existing change, so edits pile up on top of it.
        /// </summary>
        public static WorkflowChangeBuilder EditExistingWorkflow(DObject obj, DChange change, IWorkflowModifier modifier)
        {
            return new WorkflowChangeBuilder(obj, change, modifier);
        }

        public IStageChangeBuilder AddStage(INType stageType)
        {
            // The counter is incremented before the call, so the first stage of a new workflow gets
            // order 1.
            _stageCount++;
            return _modifier.CreateStage(_stageCount, _workflowId, stageType);
        }

        public IWorkflowChangeBuilder SetInitiator(int positionId)
        {
            SetAttribute("initiator", new DValue { ArrayIntValue = new[] { positionId } });
            return this;
        }
    }
}
