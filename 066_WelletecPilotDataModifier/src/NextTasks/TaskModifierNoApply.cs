/*
 * Wraps another INextTaskModifier so that tasks, workflows and stages can be created or edited on
 * it and the resulting changes read through Changes, while Apply always throws. Each forwarding
 * member returns the wrapped modifier's own builders, so edits made through them land in that
 * modifier's change set.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier.NextTasks.ChangeBuilders;

namespace Welletec.Pilot.DataModifier.NextTasks
{
    /// <summary>
    /// Lets changes be built on another task modifier and read from Changes without ever being
    /// applied: every call goes to the wrapped modifier except Apply, which is refused.
    /// </summary>
    public class TaskModifierNoApply : INextTaskModifier
    {
        private readonly INextTaskModifier _modifier;

        public TaskModifierNoApply(INextTaskModifier modifier)
        {
            // A null modifier is refused here, so every forwarding call can rely on _modifier.
            _modifier = modifier ?? throw new ArgumentNullException(nameof(modifier));
        }

        public IReadOnlyDictionary<Guid, INChange> Changes => _modifier.Changes;

        public INextTaskChangeBuilder CreateTask(Guid taskId, INType type, Guid parentId)
        {
            return _modifier.CreateTask(taskId, type, parentId);
        }

        public INextTaskChangeBuilder EditTask(Guid taskId)
        {
            return _modifier.EditTask(taskId);
        }

        public IWorkflowChangeBuilder CreateWorkflow(Guid workflowId, INType type, Guid parentId)
        {
            return _modifier.CreateWorkflow(workflowId, type, parentId);
        }

        public IWorkflowChangeBuilder EditWorkflow(Guid id)
        {
            return _modifier.EditWorkflow(id);
        }

        public IStageChangeBuilder CreateStage(int order, Guid parentId, INType stageType)
        {
            return _modifier.CreateStage(order, parentId, stageType);
        }

        public Guid Apply()
        {
            // Throwing instead of forwarding means this wrapper never passes the collected changes
            // on to the wrapped modifier's Apply.
            throw new InvalidOperationException("The changes of this modifier are only collected and are never applied");
        }
    }
}
