/*
 * Exposes a task through get-only properties, and ToDataObject converts it into the general
 * IDataObject form.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Welletec.Pilot.ClientCore;
using SynchronizationState = Welletec.Pilot.LocalStorage.SynchronizationState;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.SDK
{
    public interface ITaskObject
    {
        Guid Id { get; }
        IPerson Initiator { get; }
        IPerson Executor { get; }
        DateTime Created { get; }
        /// <summary>
        /// Attribute values are stored as object, so readers must cast them to the type that was
        /// set.
        /// </summary>
        IDictionary<string, object> Attributes { get; }
        ReadOnlyCollection<Guid> Children { get; }
        ReadOnlyCollection<Guid> InitiatorAttachments { get; }
        ReadOnlyCollection<Guid> ExecutorAttachments { get; }
        State State { get; }
        DataState DataState { get; }
        SynchronizationState SynchronizationState { get; }
        /// <summary>
        /// ChatId is a Guid that links the task to its messages.
        /// </summary>
        Guid ChatId { get; }
        bool IsVersion { get; }
        ReadOnlyCollection<string> Tags { get; }
        string Title { get; }
        string Description { get; }
        DateTime DeadlineDate { get; }
        DateTime DateOfAssignment { get; }
        /// <summary>
        /// Completion and start dates are nullable, so readers must handle missing values. The
        /// deadline and assignment dates are not nullable.
        /// </summary>
        DateTime? DateOfCompletion { get; }
        DateTime? DateOfStart { get; }
        string DisplayTitle { get; }
        bool IsAgreementTask { get; }
        /// <summary>
        /// Auditors come back as organisation units, although ITaskBuilder.SetAuditors takes int
        /// positions.
        /// </summary>
        IEnumerable<IOrganisationUnit> Auditors { get; }
        IDataObject ToDataObject();
        TaskKind Kind { get; }
    }
}
