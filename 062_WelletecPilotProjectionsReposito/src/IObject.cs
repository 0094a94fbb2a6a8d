/*
 * Read-only view of a stored object. It covers identity, data and sync state, parent and type, a
 * change counter, authorship, deletion and recycle-bin flags, attributes, children, relations, and
 * current and earlier file snapshots. It also carries history, access records, secrecy,
 * subscribers and state info. Parent is itself an IObject, so ancestors are reached by following
 * it. ToNextTask gives a task view, and GetRepository returns a repository.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.ProjectionsRepository
{
    public interface IObject
    {
        Guid Id { get; }
        DataState DataState { get; }
        SynchronizationState SynchronizationState { get; }

        IObject Parent { get; }
        INType Type { get; }

        long LastChange { get; }

        INPerson Creator { get; }
        DateTime Created { get; }
        INPerson ModifiedBy { get; }
        DateTime ModifiedDate { get; }

        bool IsDeleted { get; }
        bool IsInRecycleBin { get; }

        IReadOnlyDictionary<string, DValue> Attributes { get; }
        IReadOnlyList<DChild> Children { get; }
        IReadOnlyList<DRelation> Relations { get; }

        INFilesSnapshot ActualFileSnapshot { get; }
        IReadOnlyCollection<INFilesSnapshot> PreviousFileSnapshots { get; }

        IReadOnlyCollection<Guid> HistoryItems { get; }
        IEnumerable<AccessRecord> Access { get; }
        SecretInfo SecretInfo { get; }
        IEnumerable<int> Subscribers { get; }

        INStateInfo StateInfo { get; }
        INObject Source { get; }

        IEnumerable<KeyValuePair<INAttribute, INUserState>> UserObjectStates { get; }
        string Title { get; }
        INextTask ToNextTask();
        IProjectionsRepository GetRepository();
    }
}
