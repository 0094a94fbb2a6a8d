/*
 * Read-only view of a stored object: identity, parent and children, attributes, type, files and
 * snapshots, access data, relations, lock, state flags and subscribers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Welletec.Pilot.ClientCore;
using SynchronizationState = Welletec.Pilot.LocalStorage.SynchronizationState;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.SDK
{
    public interface IDataObject
    {
        Guid Id { get; }
        Guid ParentId { get; }
        DateTime Created { get; }
        IDictionary<string, object> Attributes { get; }
        string DisplayName { get; }
        IType Type { get; }
        IPerson Creator { get; }
        ReadOnlyCollection<IRelation> Relations { get; }
        ReadOnlyCollection<Guid> Children { get; }
        ReadOnlyCollection<Guid> RelatedSourceFiles { get; }
        /// <summary>
        /// Maps each child Guid to an int type id.
        /// </summary>
        IDictionary<Guid, int> TypesByChildren { get; }
        IStateInfo ObjectStateInfo { get; }
        DataState State { get; }
        SynchronizationState SynchronizationState { get; }
        ReadOnlyCollection<IFile> Files { get; }
        /// <summary>
        /// Keyed by int, while Access2 below lists full IAccessRecord entries with org unit, owner
        /// and inheritance source.
        /// </summary>
        IDictionary<int, IAccess> Access { get; }
        ReadOnlyCollection<IAccessRecord> Access2 { get; }
        bool IsSecret { get; }
        bool IsDeleted { get; }
        /// <summary>
        /// Gives a task view of this object as ITaskObject.
        /// </summary>
        ITaskObject ToTaskObject();
        ReadOnlyCollection<Guid> RelatedTaskInitiatorAttachments { get; }
        ReadOnlyCollection<Guid> RelatedTaskExecutorAttachments { get; }
        ReadOnlyCollection<Guid> RelatedTaskMessageAttachments { get; }
        bool IsInRecycleBin { get; }
        /// <summary>
        /// Current file set; PreviousFileSnapshots holds the earlier ones.
        /// </summary>
        IFilesSnapshot ActualFileSnapshot { get; }
        ReadOnlyCollection<IFilesSnapshot> PreviousFileSnapshots { get; }
        ReadOnlyCollection<int> Subscribers { get; }
        ILockInfo LockInfo { get; }
        /// <summary>
        /// Nullable, so an object may carry no modified date.
        /// </summary>
        DateTime? ModifiedDate { get; }
    }
}
