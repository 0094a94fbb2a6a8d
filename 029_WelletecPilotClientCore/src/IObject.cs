/*
 * Read-only view of one stored object. It exposes the object's identity, data and synchronization
 * state, type, parent, creator, attributes, children, relations, file snapshots, access records
 * and subscribers. The object can be turned into its task forms with ToTask or ToNextTask, and
 * GetRepository hands back an IProjectionsRepository.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.ClientCore
{
    public interface IObject
    {
        Guid Id { get; }
        DataState DataState { get; }
        SynchronizationState SynchronizationState { get; }
        /// <summary>
        /// Parent is typed as IObject, so a caller can walk up the hierarchy through this same
        /// interface, while Source gives the INObject type instead.
        /// </summary>
        IObject Parent { get; }
        INType Type { get; }
        long LastChange { get; }
        INPerson Creator { get; }
        DateTime Created { get; }
        bool IsDeleted { get; }
        /// <summary>
        /// IsDeleted and IsInRecycleBin are separate flags, so a caller can test each one on its
        /// own.
        /// </summary>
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
        ITask ToTask();
        INextTask ToNextTask();
        IProjectionsRepository GetRepository();
    }
}
