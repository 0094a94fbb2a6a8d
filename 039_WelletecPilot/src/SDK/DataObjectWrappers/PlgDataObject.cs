/*
 * Builds a detached, serializable copy of a data object. Scalar fields are copied as they are.
 * Nested items that have Plg wrappers are rebuilt through those wrappers: type, creator,
 * relations, files, access entries, snapshots and state info. Dictionaries and the Select-built
 * lists are new containers. The ReadOnlyCollection wrappers over the source's Guid and int lists
 * stay views of those lists. The task view is taken once in the constructor, and ToTaskObject
 * returns it on every call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.ClientCore;
using SynchronizationState = Welletec.Pilot.LocalStorage.SynchronizationState;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.SDK.DataObjectWrappers
{
    [Serializable]
    public class PlgDataObject : IDataObject
    {
        /// <summary>
        /// Holds the task view captured from the source in the constructor, stored as returned and
        /// not wrapped, so building a PlgDataObject never builds a PlgTaskObject.
        /// </summary>
        private readonly ITaskObject _task;
        public PlgDataObject(IDataObject dataObject)
        {
            // With a null source every property keeps its default value (null collections,
            // Guid.Empty ids), and ToTaskObject returns null.
            if (dataObject == null)
                return;

            Id = dataObject.Id;
            ParentId = dataObject.ParentId;
            Created = dataObject.Created;
            // Creates a new dictionary with the same keys and value references, so adding or
            // removing entries on either side later does not affect the other.
            Attributes = new Dictionary<string, object>(dataObject.Attributes);
            DisplayName = dataObject.DisplayName;
            Type = new PlgType(dataObject.Type);
            // A null source creator still produces a non-null PlgPerson whose fields are all
            // defaults; ObjectStateInfo and ActualFileSnapshot below behave the same way.
            Creator = new PlgPerson(dataObject.Creator);
            // ReadOnlyCollection wraps the given list instead of copying it, so later changes to
            // the source's list show through here; the same holds for the other Guid and int
            // lists.
            Children = new ReadOnlyCollection<Guid>(dataObject.Children);
            // Select plus ToList builds a fresh list with one wrapper per relation, in source
            // order; a null Relations collection would throw here.
            Relations = new ReadOnlyCollection<IRelation>(dataObject.Relations.Select(r => new PlgRelation(r)).ToList<IRelation>());
            RelatedSourceFiles = new ReadOnlyCollection<Guid>(dataObject.RelatedSourceFiles);
            RelatedTaskInitiatorAttachments = new ReadOnlyCollection<Guid>(dataObject.RelatedTaskInitiatorAttachments);
            RelatedTaskExecutorAttachments = new ReadOnlyCollection<Guid>(dataObject.RelatedTaskExecutorAttachments);
            RelatedTaskMessageAttachments = new ReadOnlyCollection<Guid>(dataObject.RelatedTaskMessageAttachments);
            TypesByChildren = new Dictionary<Guid, int>(dataObject.TypesByChildren);
            State = dataObject.State;
            ObjectStateInfo = new PlgStateInfo(dataObject.ObjectStateInfo);
            SynchronizationState = dataObject.SynchronizationState;
            Files = new ReadOnlyCollection<IFile>(dataObject.Files.Select(f => new PlgFile(f)).ToList<IFile>());
            // Every key keeps its entry in a new dictionary. For example, keys 3 and 7 give two
            // PlgAccess copies under the same keys. Because the keys come from a dictionary,
            // ToDictionary never sees duplicates.
            Access = dataObject.Access.ToDictionary(a => a.Key, a => (IAccess)new PlgAccess(a.Value));
            Access2 = new ReadOnlyCollection<IAccessRecord>(dataObject.Access2.Select(a => new PlgAccessRecord(a)).ToList<IAccessRecord>());
            IsSecret = dataObject.IsSecret;
            IsDeleted = dataObject.IsDeleted;
            IsInRecycleBin = dataObject.IsInRecycleBin;
            // LockInfo has no wrapper here, so the source's lock info reference is kept as it is.
            LockInfo = dataObject.LockInfo;
            ActualFileSnapshot = new PlgFilesSnapshot(dataObject.ActualFileSnapshot);
            PreviousFileSnapshots = new ReadOnlyCollection<IFilesSnapshot>(dataObject.PreviousFileSnapshots.Select(s => new PlgFilesSnapshot(s)).ToList<IFilesSnapshot>());
            Subscribers = new ReadOnlyCollection<int>(dataObject.Subscribers);
            ModifiedDate = dataObject.ModifiedDate;
            _task = dataObject.ToTaskObject();
        }

        public Guid Id { get; }
        public Guid ParentId { get; }
        public DateTime Created { get; }
        public IDictionary<string, object> Attributes { get; }
        public string DisplayName { get; }
        public IType Type { get; }
        public IPerson Creator { get; }
        public ReadOnlyCollection<Guid> Children { get; }
        public ReadOnlyCollection<IRelation> Relations { get; }
        public ReadOnlyCollection<Guid> RelatedSourceFiles { get; }
        public ReadOnlyCollection<Guid> RelatedTaskInitiatorAttachments { get; }
        public ReadOnlyCollection<Guid> RelatedTaskExecutorAttachments { get; }
        public ReadOnlyCollection<Guid> RelatedTaskMessageAttachments { get; }
        public IDictionary<Guid, int> TypesByChildren { get; }
        public DataState State { get; }
        public IStateInfo ObjectStateInfo { get; }
        public SynchronizationState SynchronizationState { get; }
        public ReadOnlyCollection<IFile> Files { get; }
        public IDictionary<int, IAccess> Access { get; }
        public ReadOnlyCollection<IAccessRecord> Access2 { get; }
        public bool IsSecret { get; }
        public bool IsDeleted { get; }
        public bool IsInRecycleBin { get; }
        public IFilesSnapshot ActualFileSnapshot { get; }
        public ReadOnlyCollection<IFilesSnapshot> PreviousFileSnapshots { get; }
        public ReadOnlyCollection<int> Subscribers { get; }
        public ILockInfo LockInfo { get; }
        public DateTime? ModifiedDate { get; }
        /// <summary>
        /// Returns the same captured reference on each call; the source is not asked again.
        /// </summary>
        public ITaskObject ToTaskObject()
        {
            return _task;
        }
    }
}
