/*
 * Read-only view of a task: identity and sync state, parent, type, the people and org-unit
 * positions involved, creator and creation time, attributes, lists of child, history and
 * attachment ids, the chat, dates, and display data. Completion and revocation dates are nullable,
 * while the deadline and assignment dates are always plain DateTime values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.ProjectionsRepository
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
        /// <summary>
        /// Child and attachment ids come as ReadOnlyCollection and history items as IReadOnlyList,
        /// so none of them can be modified through this interface.
        /// </summary>
        ReadOnlyCollection<Guid> Children { get; }
        IReadOnlyList<Guid> HistoryItems { get; }
        ReadOnlyCollection<Guid> InitiatorAttachments { get; }
        ReadOnlyCollection<Guid> ExecutorAttachments { get; }
        ReadOnlyCollection<Guid> Attachments { get; }
        Guid Chat { get; }

        INObject Source { get; }

        DateTime DeadlineDate { get; }
        DateTime DateOfAssignment { get; }
        DateTime? DateOfCompletion { get; }
        DateTime? DateOfRevocation { get; }

        INUserState UserState { get; }
        DataState DataState { get; }

        string DisplayTitle { get; }
        IEnumerable<string> Tags { get; }
        bool IsRevoked { get; }
    }
}
