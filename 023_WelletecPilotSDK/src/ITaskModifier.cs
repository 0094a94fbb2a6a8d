/*
 * Hands out builders for new or edited tasks, workflows and stages. Apply takes no arguments and
 * acts on the modifier as a whole. Since the modifier is IDisposable, callers should dispose it,
 * usually in a using block. NewTask with an executor list returns a sequence of builders. The
 * workflow form of NewTask takes a single executor position and returns one builder.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.SDK
{
    public interface ITaskModifier : IDisposable
    {
        IWorkflowChangeBuilder NewWorkflow();
        IStageChangeBuilder NewStage(IWorkflowObject workflow);
        IEnumerable<ITaskBuilder> NewTask(string title, string description, IEnumerable<int> executors, DateTime deadLine);
        IEnumerable<ITaskBuilder> NewTask(string title, string description, IEnumerable<int> executors, DateTime deadLine, IEnumerable<Guid> attachments);
        ITaskBuilder NewTask(IWorkflowObject workflow, IStageObject stage, int executorPosition);
        ITaskBuilder NewAgreementTask(IWorkflowObject workflow, IStageObject stage, int executorPosition);
        ITaskBuilder EditTask(ITaskObject task);
        ITaskBuilder EditTaskById(Guid taskId);
        IWorkflowChangeBuilder EditWorkflow(IWorkflowObject workflow);
        IStageChangeBuilder EditStage(IStageObject stage);
        void Apply();
    }
}
