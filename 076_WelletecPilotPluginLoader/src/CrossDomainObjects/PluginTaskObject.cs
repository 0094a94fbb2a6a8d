/*
 * Builds a marshal-by-reference snapshot of a workflow task for plugins in another application
 * domain. The task constructor copies scalar fields, wraps the type and the three people in plugin
 * wrappers, passes the id collections through unchanged, and converts the workflow, data and
 * synchronization states to SDK enums with three switch helpers. The object-based constructor sets
 * only the two identifiers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Welletec.Pilot.PluginLoader.CrossDomainObjects
{
    public class PluginTaskObject : MarshalByRefObject, SDK.ITaskObject
    {
        public PluginTaskObject(ClientCore.ITask task)
        {
            if (task == null)
                throw new ArgumentNullException("task");

            // A null task throws ArgumentNullException before any property is set.
            Id = task.Id;
            ParentId = task.ParentId;
            Type = new PluginDataType(task.Type);
            // PluginDataPerson throws ArgumentNullException on null, so a task without an
            // initiator, executor or creator cannot be converted.
            Initiator = new PluginDataPerson(task.Initiator);
            Executor = new PluginDataPerson(task.Executor);
            Creator = new PluginDataPerson(task.Creator);
            Created = task.Created;
            // Throws InvalidCastException unless the task's attributes are that read-only
            // dictionary type.
            Attributes = (Core.ReadOnlyDictionary<string, object>)task.Attributes;
            // These three collections are assigned as is, so the snapshot shares the instances
            // returned by the task rather than holding copies.
            Children = task.Children;
            InitiatorAttachments = task.InitiatorAttachments;
            ExecutorAttachments = task.ExecutorAttachments;
            Title = task.Title;
            Description = task.Description;
            // Dates are copied as given; no check ties DeadlineDate to DateOfAssignment or
            // Created.
            DeadlineDate = task.DeadlineDate;
            DateOfAssignment = task.DateOfAssignment;
            DisplayTitle = task.DisplayTitle;
            IsAgreementTask = task.IsAgreementTask;
            // A state outside the mapped sets makes the constructor throw
            // ArgumentOutOfRangeException, so no partly built object is returned.
            State = this.SetState(task.State);
            SynchronizationState = this.SetSynchronizationState(task.SynchronizationState);
            DataState = this.SetDataState(task.DataState);
        }

        /// <summary>
        /// Only Id and ParentId are filled; people, type, collections and strings stay null, dates
        /// stay DateTime.MinValue and IsAgreementTask stays false.
        /// </summary>
        public PluginTaskObject(Core.NObject @object)
        {
            if (@object == null)
                throw new ArgumentNullException("object");

            Id = @object.Id;
            ParentId = @object.ParentId;
        }

        public Guid Id { get; private set; }

        public Guid ParentId { get; private set; }

        public SDK.IType Type { get; private set; }

        public SDK.IPerson Initiator { get; private set; }

        public SDK.IPerson Executor { get; private set; }

        public SDK.IPerson Creator { get; private set; }

        public DateTime Created { get; private set; }

        public IDictionary<string, object> Attributes { get; private set; }

        public ReadOnlyCollection<Guid> Children { get; private set; }

        public ReadOnlyCollection<Guid> InitiatorAttachments { get; private set; }

        public ReadOnlyCollection<Guid> ExecutorAttachments { get; private set; }

        public SDK.State State { get; private set; }

        public SDK.DataState DataState { get; private set; }

        public SDK.SynchronizationState SynchronizationState { get; private set; }

        public string Title { get; private set; }

        public string Description { get; private set; }

        public DateTime DeadlineDate { get; private set; }

        public DateTime DateOfAssignment { get; private set; }

        public string DisplayTitle { get; private set; }

        public bool IsAgreementTask { get; private set; }

        /// <summary>
        /// Maps the six workflow states Created, InProgress, AsDone, Done, Declined and Revoked to
        /// SDK members of the same name; any other value throws.
        /// </summary>
        private SDK.State SetState(Core.WorkFlow.State wfState)
        {
            switch (wfState)
            {
                case Core.WorkFlow.State.Created:
                    {
                        return SDK.State.Created;
                    }
                case Core.WorkFlow.State.InProgress:
                    {
                        return SDK.State.InProgress;
                    }
                case Core.WorkFlow.State.AsDone:
                    {
                        return SDK.State.AsDone;
                    }
                case Core.WorkFlow.State.Done:
                    {
                        return SDK.State.Done;
                    }
                case Core.WorkFlow.State.Declined:
                    {
                        return SDK.State.Declined;
                    }
                case Core.WorkFlow.State.Revoked:
                    {
                        return SDK.State.Revoked;
                    }
                default:
                    throw new ArgumentOutOfRangeException("Core.WorkFlow.State");
            }
        }

        /// <summary>
        /// Converts client data states None, Queued, NotLoaded and Loaded one-to-one; other values
        /// throw ArgumentOutOfRangeException naming ClientCore.DataState.
        /// </summary>
        private SDK.DataState SetDataState(ClientCore.DataState coreState)
        {
            switch (coreState)
            {
                case ClientCore.DataState.None:
                    {
                        return SDK.DataState.None;
                    }
                case ClientCore.DataState.Queued:
                    {
                        return SDK.DataState.Queued;
                    }
                case ClientCore.DataState.NotLoaded:
                    {
                        return SDK.DataState.NotLoaded;
                    }
                case ClientCore.DataState.Loaded:
                    {
                        return SDK.DataState.Loaded;
                    }
                default:
                    throw new ArgumentOutOfRangeException("ClientCore.DataState");
            }
        }

        /// <summary>
        /// Converts None, Changed and InSync one-to-one; other values throw, with the parameter
        /// name ClientCore.SynchronizationState.
        /// </summary>
        private SDK.SynchronizationState SetSynchronizationState(ClientCore.SynchronizationState coreState)
        {
            switch (coreState)
            {
                case ClientCore.SynchronizationState.None:
                    {
                        return SDK.SynchronizationState.None;
                    }
                case ClientCore.SynchronizationState.Changed:
                    {
                        return SDK.SynchronizationState.Changed;
                    }
                case ClientCore.SynchronizationState.InSync:
                    {
                        return SDK.SynchronizationState.InSync;
                    }
                default:
                    throw new ArgumentOutOfRangeException("ClientCore.SynchronizationState");
            }
        }
    }
}
