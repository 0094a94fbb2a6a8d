/*
 * Gives plugins a task modifier whose entry points are all disabled. Each creation, edit and Apply
 * call throws NotSupportedException, so a plugin can never reach a builder or commit a change
 * through it. Dispose is the one member that returns normally.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    public class PluginTaskModifier : ITaskModifier
    {
        [Obsolete]
        public IWorkflowChangeBuilder NewWorkflow()
        {
            throw new NotSupportedException("Use next task instead");
        }

        [Obsolete]
        public IStageChangeBuilder NewStage(IWorkflowObject workflow)
        {
            throw new NotSupportedException("Use next task instead");
        }

        /// <summary>
        /// This overload forwards with an empty Guid array to the five-argument overload and gets
        /// its NotSupportedException from there. Because of the lazy return type, it throws right
        /// away rather than on enumeration.
        /// </summary>
        [Obsolete]
        public IEnumerable<ITaskBuilder> NewTask(string title, string description, IEnumerable<int> executors, DateTime deadLine)
        {
            return NewTask(title, description, executors, deadLine, new Guid[0]);
        }

        [Obsolete]
        public IEnumerable<ITaskBuilder> NewTask(string title, string description, IEnumerable<int> executors, DateTime deadLine, IEnumerable<Guid> attachments)
        {
            throw new NotSupportedException("Use next task instead");
        }

        [Obsolete]
        public ITaskBuilder NewTask(IWorkflowObject workflow, IStageObject stage, int executorPosition)
        {
            throw new NotSupportedException("Use next task instead");
        }

        [Obsolete]
        public ITaskBuilder NewAgreementTask(IWorkflowObject workflow, IStageObject stage, int executorPosition)
        {
            throw new NotSupportedException("Use next task instead");
        }

        [Obsolete]
        public ITaskBuilder EditTask(ITaskObject task)
        {
            throw new NotSupportedException("Use next task instead");
        }

        [Obsolete]
        public ITaskBuilder EditTaskById(Guid taskId)
        {
            throw new NotSupportedException("Use next task instead");
        }

        [Obsolete]
        public IWorkflowChangeBuilder EditWorkflow(IWorkflowObject workflow)
        {
            throw new NotSupportedException("Use next task instead");
        }

        [Obsolete]
        public IStageChangeBuilder EditStage(IStageObject stage)
        {
            throw new NotSupportedException("Use next task instead");
        }

        /// <summary>
        /// Apply throws as well, so there is no commit step, even for a caller that skipped the
        /// builder methods.
        /// </summary>
        [Obsolete]
        public void Apply()
        {
            throw new NotSupportedException("Use next task instead");
        }

        /// <summary>
        /// The class holds no state, so Dispose does nothing and may be called at any time.
        /// </summary>
        public void Dispose()
        {

        }
    }
}
