/*
 * Exported as ITaskModifier, it wraps another ITaskModifier and forwards each call after checking
 * its arguments. Null reference arguments are rejected with ArgumentNullException, and EditTask
 * also requires a loaded task. The builders returned come straight from the wrapped modifier, and
 * Apply and Dispose are forwarded too, so disposing this wrapper disposes the wrapped one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Security.Permissions;
using Welletec.Pilot.SDK;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.PluginObjects
{
    [Export(typeof(ITaskModifier))]
    public class TaskModifier : MarshalByRefObject, ITaskModifier, IDisposable
    {
        private readonly ITaskModifier _objectModifier;

        public TaskModifier(ITaskModifier objectModifier)
        {
            // Rejecting null here lets every forwarded call use the field without a check.
            if (objectModifier == null)
            {
                throw new ArgumentNullException("objectModifier");   
            }
            
            _objectModifier = objectModifier;
        }

        /// <summary>
        /// Every member except Dispose and InitializeLifetimeService is marked Obsolete, so callers
        /// get compiler warnings.
        /// </summary>
        [Obsolete]
        public IWorkflowChangeBuilder NewWorkflow()
        {
            return _objectModifier.NewWorkflow();
        }

        [Obsolete]
        public IStageChangeBuilder NewStage(IWorkflowObject workflow)
        {
            if (workflow == null)
            {
                throw new ArgumentNullException("workflow");
            }

            return _objectModifier.NewStage(workflow);
        }

        [Obsolete]
        public IEnumerable<ITaskBuilder> NewTask(string title, string description, IEnumerable<int> executors, DateTime deadLine)
        {
            // Only executors is checked; a null title or description and any deadline value pass
            // through unchanged.
            if (executors == null)
            {
                throw new ArgumentNullException("executors");
            }

            return _objectModifier.NewTask(title, description, executors, deadLine);
        }

        [Obsolete]
        public IEnumerable<ITaskBuilder> NewTask(string title, string description, IEnumerable<int> executors, DateTime deadLine, IEnumerable<Guid> attachments)
        {
            if (executors == null)
            {
                throw new ArgumentNullException("executors");
            }
            // attachments is checked after executors, so when both are null the error names
            // executors.
            if (attachments == null)
            {
                throw new ArgumentNullException("attachments");
            }

            return _objectModifier.NewTask(title, description, executors, deadLine, attachments);
        }

        [Obsolete]
        public ITaskBuilder NewTask(IWorkflowObject workflow, IStageObject stage, int executorPosition)
        {
            if (workflow == null)
            {
                throw new ArgumentNullException("workflow");
            }
            if (stage == null)
            {
                throw new ArgumentNullException("stage");
            }

            // executorPosition is forwarded without a range check.
            return _objectModifier.NewTask(workflow, stage, executorPosition);
        }

        [Obsolete]
        public ITaskBuilder NewAgreementTask(IWorkflowObject workflow, IStageObject stage, int executorPosition)
        {
            if (workflow == null)
            {
                throw new ArgumentNullException("workflow");
            }
            if (stage == null)
            {
                throw new ArgumentNullException("stage");
            }

            return _objectModifier.NewAgreementTask(workflow, stage, executorPosition);
        }

        [Obsolete]
        public ITaskBuilder EditTask(ITaskObject task)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }
            // A task whose data is not loaded is refused before it reaches the wrapped modifier,
            // with InvalidOperationException rather than an argument exception.
            if (task.DataState != DataState.Loaded)
            {
                throw new InvalidOperationException("DataObject is not loaded.");
            }

            return _objectModifier.EditTask(task);
        }

        [Obsolete]
        public ITaskBuilder EditTaskById(Guid taskId)
        {
            // The id is forwarded unchecked.
            return _objectModifier.EditTaskById(taskId);
        }

        [Obsolete]
        public IWorkflowChangeBuilder EditWorkflow(IWorkflowObject workflow)
        {
            if (workflow == null)
            {
                throw new ArgumentNullException("workflow");
            }
            return _objectModifier.EditWorkflow(workflow);
        }

        [Obsolete]
        public IStageChangeBuilder EditStage(IStageObject stage)
        {
            if (stage == null)
            {
                throw new ArgumentNullException("stage");
            }
            return _objectModifier.EditStage(stage);
        }

        [Obsolete]
        public void Apply()
        {
            // This wrapper keeps no builders of its own, so Apply acts only on what the wrapped
            // modifier holds.
            _objectModifier.Apply();
        }

        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            // An unlimited remoting lease lets callers in another domain keep a working reference.
            return null;
        }

        public void Dispose()
        {
            // Ownership comes with the constructor argument: disposing the wrapper disposes the
            // wrapped modifier, so the caller should not go on using it afterwards.
            _objectModifier.Dispose();
        }
    }
}
