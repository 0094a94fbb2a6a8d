/*
 * Builds a detached, serializable copy of a task. Scalars are copied; initiator and executor are
 * rebuilt as PlgPerson, and auditors as PlgOrganisationUnit. The task's data object view is
 * rebuilt as a PlgDataObject. That PlgDataObject keeps the source task's own ToTaskObject result
 * instead of a new PlgTaskObject, so the two constructors do not call each other in a loop.
 * ToDataObject returns the stored copy every time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.ClientCore;
using SynchronizationState = Welletec.Pilot.LocalStorage.SynchronizationState;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.SDK.DataObjectWrappers
{
    [Serializable]
    public class PlgTaskObject : ITaskObject
    {
        /// <summary>
        /// Holds the data object copy built once at the end of the constructor; it is null when the
        /// task was null.
        /// </summary>
        private readonly IDataObject _object;
        public PlgTaskObject(ITaskObject task)
        {
            if (task == null)
                return;

            Id = task.Id;
            // A null initiator or executor still gives a non-null PlgPerson with default fields.
            Initiator = new PlgPerson(task.Initiator);
            Executor = new PlgPerson(task.Executor);
            Created = task.Created;
            // Creates a new dictionary holding the same value references.
            Attributes = new Dictionary<string, object>(task.Attributes);
            // These ReadOnlyCollections wrap the source lists, so they reflect later changes made
            // to them.
            Children = new ReadOnlyCollection<Guid>(task.Children);
            InitiatorAttachments = new ReadOnlyCollection<Guid>(task.InitiatorAttachments);
            ExecutorAttachments = new ReadOnlyCollection<Guid>(task.ExecutorAttachments);
            State = task.State;
            DataState = task.DataState;
            Title = task.Title;
            Description = task.Description;
            DeadlineDate = task.DeadlineDate;
            DateOfAssignment = task.DateOfAssignment;
            DateOfCompletion = task.DateOfCompletion;
            DateOfStart = task.DateOfStart;
            DisplayTitle = task.DisplayTitle;
            IsAgreementTask = task.IsAgreementTask;
            SynchronizationState = task.SynchronizationState;
            ChatId = task.ChatId;
            IsVersion = task.IsVersion;
            // The auditors are enumerated now into a new list, so later changes to the source's
            // auditors are not seen; each auditor becomes a PlgOrganisationUnit.
            Auditors = new List<IOrganisationUnit>(task.Auditors.Select(a => new PlgOrganisationUnit(a)));
            Tags = new ReadOnlyCollection<string>(task.Tags);
            Kind = task.Kind;
            // The result of task.ToDataObject() is wrapped in PlgDataObject, which copies that
            // data object's fields too; a null result still yields a PlgDataObject with default
            // values.
            _object = new PlgDataObject(task.ToDataObject());
        }

        public Guid Id { get; }
        public IPerson Initiator { get; }
        public IPerson Executor { get; }
        public DateTime Created { get; }
        public IDictionary<string, object> Attributes { get; }
        public ReadOnlyCollection<Guid> Children { get; }
        public ReadOnlyCollection<Guid> InitiatorAttachments { get; }
        public ReadOnlyCollection<Guid> ExecutorAttachments { get; }
        public State State { get; }
        public DataState DataState { get; }
        public string Title { get; }
        public string Description { get; }
        public DateTime DeadlineDate { get; }
        public DateTime DateOfAssignment { get; }
        public DateTime? DateOfCompletion { get; }
        public DateTime? DateOfStart { get; }
        public string DisplayTitle { get; }
        public bool IsAgreementTask { get; }
        public SynchronizationState SynchronizationState { get; }
        public Guid ChatId { get; }
        public bool IsVersion { get; }
        public IEnumerable<IOrganisationUnit> Auditors { get; }
        public ReadOnlyCollection<string> Tags { get; }
        public TaskKind Kind { get; }

        /// <summary>
        /// Returns the copy captured in the constructor, not a fresh conversion.
        /// </summary>
        public IDataObject ToDataObject()
        {
            return _object;
        }
    }
}
