/*
 * A settable snapshot of a stored data object handed to plugins, and it does not derive from
 * MarshalByRefObject. Identity, type, attributes, relations, children, files, access, state, lock
 * and history ids are all plain auto-properties filled by whoever builds the object. Its only
 * behaviour is the obsolete task link: SetTaskObject stores an ITaskObject and ToTaskObject
 * returns it. ToTaskObject returns null until SetTaskObject has been called. PluginTaskObject
 * keeps the reverse link through its constructor, so the two objects can refer to each other.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Data;
using Welletec.Pilot.ClientCore;
using SynchronizationState = Welletec.Pilot.LocalStorage.SynchronizationState;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.PluginLoader.CrossDomainObjects
{
    public class PluginDataObject : IDataObject
    {
        /// <summary>
        /// A back-reference that only SetTaskObject writes and only ToTaskObject reads.
        /// </summary>
        private ITaskObject _taskObject;

        public Guid Id { get; set; }
        public Guid ParentId { get; set; }
        public long LastChange { get; set; }
        public DateTime Created { get; set; }
        public IDictionary<string, object> Attributes { get; set; }
        public string DisplayName { get; set; }
        public IType Type { get; set; }
        public IPerson Creator { get; set; }
        public IPerson ModifiedBy { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public ReadOnlyCollection<IRelation> Relations { get; set; }
        public ReadOnlyCollection<Guid> Children { get; set; }
        public ReadOnlyCollection<Guid> RelatedSourceFiles { get; set; }
        public IDictionary<Guid, int> TypesByChildren { get; set; }
        public IStateInfo ObjectStateInfo { get; set; }
        public DataState State { get; set; }
        public SynchronizationState SynchronizationState { get; set; }
        public ReadOnlyCollection<IFile> Files { get; set; }
        /// <summary>
        /// Access and Access2 are independent properties, and nothing in this class keeps them in
        /// step.
        /// </summary>
        public IDictionary<int, IAccess> Access { get; set; }
        public ReadOnlyCollection<IAccessRecord> Access2 { get; set; }
        public bool IsSecret { get; set; }
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Overwrites any earlier value. Null is accepted and makes ToTaskObject return null.
        /// </summary>
        [Obsolete]
        public void SetTaskObject(ITaskObject taskObject)
        {
            _taskObject = taskObject;
        }

        [Obsolete]
        public ITaskObject ToTaskObject()
        {
            return _taskObject;
        }

        [Obsolete]
        public ReadOnlyCollection<Guid> RelatedTaskInitiatorAttachments { get; set; }

        [Obsolete]
        public ReadOnlyCollection<Guid> RelatedTaskExecutorAttachments { get; set; }

        [Obsolete]
        public ReadOnlyCollection<Guid> RelatedTaskMessageAttachments { get; set; }

        public bool IsInRecycleBin { get; set; }

        public IFilesSnapshot ActualFileSnapshot { get; set; }
        public ReadOnlyCollection<IFilesSnapshot> PreviousFileSnapshots { get; set; }

        public ReadOnlyCollection<int> Subscribers { get; set; }
        public ILockInfo LockInfo { get; set; }
        public ReadOnlyCollection<Guid> Context { get; set; }
        public ReadOnlyCollection<Guid> HistoryItems { get; set; }
        public ISecretInfo SecretInfo { get; set; }
    }
}
