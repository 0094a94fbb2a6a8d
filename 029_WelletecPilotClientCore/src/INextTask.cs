/*
 * Read-only view of a task: its id, parent, type and synchronization state, the people and
 * organisation positions involved, its key dates, attribute values and tags, and id lists for its
 * children, history items, attachments and chat.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.ClientCore
{
    public interface INextTask
    {
        Guid Id { get; }

        SynchronizationState SynchronizationState { get; }

        Guid ParentId { get; }

        INType Type { get; }

        INPerson Initiator { get; }

        IEnumerable<INPerson> Responsible { get; }

        INOrganisationUnit InitiatorPosition { get; }

        INPerson Executor { get; }

        INOrganisationUnit ExecutorPosition { get; }

        IEnumerable<INOrganisationUnit> AllOrgUnitsPositions { get; }

        INPerson Creator { get; }

        DateTime Created { get; }

        IReadOnlyDictionary<string, DValue> Attributes { get; }

        ReadOnlyCollection<Guid> Children { get; }

        IReadOnlyList<Guid> HistoryItems { get; }

        ReadOnlyCollection<Guid> InitiatorAttachments { get; }

        ReadOnlyCollection<Guid> ExecutorAttachments { get; }

        ReadOnlyCollection<Guid> Attachments { get; }

        Guid Chat { get; }

        INObject Source { get; }

        DateTime DeadlineDate { get; }

        DateTime DateOfAssignment { get; }

        /// <summary>
        /// Completion and revocation dates are nullable, unlike the deadline and assignment dates,
        /// so a task may have neither.
        /// </summary>
        DateTime? DateOfCompletion { get; }

        DateTime? DateOfRevocation { get; }

        INUserState UserState { get; }

        /// <summary>
        /// Loading state of the task's data: Unknown, NoData, Loaded or NonExistent.
        /// </summary>
        DataState DataState { get; }

        string DisplayTitle { get; }

        IEnumerable<string> Tags { get; }

        bool IsRevoked { get; }
    }
}
