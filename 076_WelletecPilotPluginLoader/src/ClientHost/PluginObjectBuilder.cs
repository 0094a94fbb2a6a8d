/*
 * Adapts the plugin SDK's fluent IObjectBuilder onto a data-layer IObjectChangeBuilder. Most calls
 * forward one edit to the change builder and return this, so calls can be chained. Values are
 * translated as they cross: relation types are converted by enum name, streams are wrapped in
 * DocumentInfo with a factory that hands back the caller's stream, access levels that contain Edit
 * are widened, and boolean flags become ObjectState values. File operations share the injected
 * file storage, and the DataObject property wraps the change builder's new object using the
 * backend. Instances are made by PluginObjectModifierBase, which keeps them and disposes them.
 */
using System;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using ObjectRelationType = Welletec.Pilot.SDK.ObjectRelationType;
using AccessLevel = Welletec.Pilot.DataClasses.AccessLevel;
using AccessInheritance = Welletec.Pilot.DataClasses.AccessInheritance;
using AccessType = Welletec.Pilot.DataClasses.AccessType;
using ObjectState = Welletec.Pilot.DataClasses.ObjectState;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    /// <summary>
    /// Each instance is bound to one change builder, and so to one object's pending change. It
    /// keeps no state of its own beyond the three references it is given.
    /// </summary>
    public class PluginObjectBuilder : IObjectBuilder, IDisposable
    {
        /// <summary>
        /// Receives every forwarded edit. All pending-change state lives in this change builder,
        /// not in this class.
        /// </summary>
        private readonly IObjectChangeBuilder _changeBuilder;
        private readonly IFileStorage _fileStorage;
        /// <summary>
        /// This may be null, because the constructor checks only the other two arguments. It is
        /// read only by the DataObject getter.
        /// </summary>
        private readonly IModifierBackend _backend;

        public PluginObjectBuilder(IObjectChangeBuilder changeBuilder, IFileStorage fileStorage, IModifierBackend backend)
        {
            if (changeBuilder == null) throw new ArgumentNullException(nameof(changeBuilder));
            if (fileStorage == null) throw new ArgumentNullException(nameof(fileStorage));

            _changeBuilder = changeBuilder;
            _fileStorage = fileStorage;
            _backend = backend;
        }

        /// <summary>
        /// The SetAttribute overloads differ only in value type. Each passes name and value
        /// unchanged to the change builder overload of the same type and returns this.
        /// </summary>
        public IObjectBuilder SetAttribute(string name, string value)
        {
            _changeBuilder.SetAttribute(name, value);
            return this;
        }

        public IObjectBuilder SetAttribute(string name, int value)
        {
            _changeBuilder.SetAttribute(name, value);
            return this;
        }

        public IObjectBuilder SetAttribute(string name, double value)
        {
            _changeBuilder.SetAttribute(name, value);
            return this;
        }

        public IObjectBuilder SetAttribute(string name, DateTime value)
        {
            _changeBuilder.SetAttribute(name, value);
            return this;
        }

        public IObjectBuilder SetAttribute(string name, Guid value)
        {
            _changeBuilder.SetAttribute(name, value);
            return this;
        }

        public IObjectBuilder SetAttribute(string name, int[] value)
        {
            _changeBuilder.SetAttribute(name, value);
            return this;
        }

        public IObjectBuilder SetAttribute(string name, decimal value)
        {
            _changeBuilder.SetAttribute(name, value);
            return this;
        }

        public IObjectBuilder SetAttribute(string name, long value)
        {
            _changeBuilder.SetAttribute(name, value);
            return this;
        }

        public IObjectBuilder SetAttribute(string name, string[] value)
        {
            _changeBuilder.SetAttribute(name, value);
            return this;
        }

        public IObjectBuilder SetAttributeAsObject(string name, object value)
        {
            // A value of any type is wrapped in a DValue, so the change builder receives a single
            // wrapper type instead of a typed overload.
            _changeBuilder.SetAttribute(name, new DValue { Value = value });
            return this;
        }

        public IObjectBuilder RemoveAttribute(string name)
        {
            _changeBuilder.RemoveAttribute(name);
            return this;
        }

        public IObjectBuilder AddRelation(string name, ObjectRelationType type, Guid sourceId, Guid targetId, DateTime versionId)
        {
            // The relation is recorded with sourceId as its Id. The SDK type is mapped to
            // RelationType by member name, so Enum.Parse throws ArgumentException if a name has no
            // match in RelationType.
            _changeBuilder.AddRelation(new DRelation
            {
                Name = name,
                Id = sourceId,
                TargetId = targetId,
                Type = (RelationType)Enum.Parse(typeof(RelationType), type.ToString()),
                VersionId = versionId
            });
            return this;
        }

        public IDataObject DataObject
        {
            get
            {
                // Each read asks the change builder again and builds a fresh wrapper bound to the
                // backend. The result is null whenever GetNewObject returns null.
                var nObject = _changeBuilder.GetNewObject();
                return nObject == null ? null : DataObjects.Create(nObject, _backend);
            }
        }

        public IObjectBuilder AddFile(string path)
        {
            // An empty path throws ArgumentNullException too, the same as a null path.
            if (string.IsNullOrEmpty(path)) throw new ArgumentNullException(nameof(path));

            // Only the path is supplied here, and the remaining six DocumentInfo values are left
            // null.
            var info = new DocumentInfo(path, null, null, null, null, null, null);
            _changeBuilder.AddFile(info, _fileStorage);
            return this;
        }

        public IObjectBuilder AddFile(string name, System.IO.Stream stream, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime)
        {
            // Behaves like the overload below, but the new file id is discarded.
            return AddFile(name, stream, creationTime, lastAccessTime, lastWriteTime, out _);
        }

        public IObjectBuilder AddFile(string name, System.IO.Stream stream, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime, out Guid fileId)
        {
            if (name is null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (stream is null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // The content factory returns the caller's own stream. That stream therefore has to
            // stay usable for as long as the change builder may call the factory.
            var info = new DocumentInfo(name, () => stream, creationTime, lastAccessTime, lastWriteTime);
            var file = _changeBuilder.AddFile(info, _fileStorage);
            // The id comes from the file record that the change builder returns. Callers can use
            // it in later calls such as SetFileState or RemoveFile.
            fileId = file.Id;
            return this;
        }

        public IObjectBuilder AddFileInSnapshot(DateTime snapshotCreated, string name, System.IO.Stream stream, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime, out Guid fileId)
        {
            if (name is null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (stream is null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            var info = new DocumentInfo(name, () => stream, creationTime, lastAccessTime, lastWriteTime);
            // snapshotCreated picks the target snapshot by its creation time. This is the same key
            // that MakeSnapshotActual passes as snapshot.Created.
            var file = _changeBuilder.AddFileInSnapshot(snapshotCreated, info, _fileStorage);
            fileId = file.Id;

            return this;
        }

        /// <summary>
        /// The file to replace is matched by the name of the given file, or by the new file's own name when no file is given.
        /// </summary>
        public IObjectBuilder AddOrReplaceFile(string name, System.IO.Stream stream, IFile file, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime)
        {
            var info = CreateDocumentInfo(name, stream, creationTime, lastAccessTime, lastWriteTime);
            // CreateDocumentInfo validates name and stream before the change builder is called, so
            // a null argument leaves the pending change untouched.
            _changeBuilder.AddOrReplaceFile(info, file?.Name ?? info.Name, _fileStorage);
            return this;
        }

        public IObjectBuilder ReplaceFileInSnapshot(DateTime snapshotCreated, Guid fileToReplace, string name, System.IO.Stream stream, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime)
        {
            var info = CreateDocumentInfo(name, stream, creationTime, lastAccessTime, lastWriteTime);
            // The change builder takes a storage provider for this call rather than the storage
            // itself, so the storage is wrapped in a new provider on each call.
            var provider = new FileStorageProvider(_fileStorage);
            _changeBuilder.ReplaceFileInSnapshot(snapshotCreated, fileToReplace, info, provider);
            return this;
        }

        public IObjectBuilder RemoveFile(Guid fileId)
        {
            _changeBuilder.DeleteFile(fileId);
            return this;
        }

        /// <summary>
        /// No access type is passed, so the shorter AddAccessRecord overload is used. positionId is
        /// stored as the record's org unit id, which is the same id RemoveAccessRights matches on.
        /// </summary>
        public IObjectBuilder SetAccessRights(int positionId, AccessLevel level, DateTime validThrough, bool isInheritable)
        {
            // The bool maps to the data-layer inheritance value: true to Inheritable, false to
            // None.
            _changeBuilder.AddAccessRecord(positionId, level, validThrough, isInheritable ? DataClasses.AccessInheritance.Inheritable : DataClasses.AccessInheritance.None);
            return this;
        }

        public IObjectBuilder AddAccessRecords(int orgUnitId, AccessLevel level, DateTime validThrough, AccessInheritance inheritance, AccessType type)
        {
            // The SDK level is cast straight to the data-layer enum, so both enums must keep the
            // same numeric flag values. Edit always brings Create and View with it, so Edit alone
            // is stored as Edit | Create | View.
            var accessLevel = level;

            // Example: Edit becomes Edit | Create | View. View alone, or View | Create, passes
            // through unchanged because neither contains the Edit flag.
            if (accessLevel.HasFlag(DataClasses.AccessLevel.Edit))
            {
                accessLevel = accessLevel | DataClasses.AccessLevel.Create | DataClasses.AccessLevel.View;
            }

            _changeBuilder.AddAccessRecord(orgUnitId, accessLevel, validThrough, inheritance, type);

            return this;
        }

        /// <summary>
        /// Unlike AddAccessRecords, this stores level exactly as given, and Edit is not widened
        /// with Create and View.
        /// </summary>
        public IObjectBuilder AddAccessRecords2(int orgUnitId, AccessLevel level, DateTime validThrough, AccessInheritance inheritance, AccessType type)
        {
            _changeBuilder.AddAccessRecord(orgUnitId, level, validThrough, inheritance, type);

            return this;
        }

        public IObjectBuilder AddAccessRecords(int orgUnitId, AccessLevel level, DateTime validThrough, AccessInheritance inheritance, AccessType type, int[] typeIds)
        {
            var accessLevel = level;

            // Applies the same Edit widening as the overload without typeIds. typeIds is passed on
            // unchanged.
            if (accessLevel.HasFlag(DataClasses.AccessLevel.Edit))
            {
                accessLevel = accessLevel | DataClasses.AccessLevel.Create | DataClasses.AccessLevel.View;
            }

            _changeBuilder.AddAccessRecord(orgUnitId, accessLevel, validThrough, inheritance, type, typeIds);

            return this;
        }

        /// <summary>
        /// Stores level as given, the same as the other AddAccessRecords2, and passes typeIds
        /// through.
        /// </summary>
        public IObjectBuilder AddAccessRecords2(int orgUnitId, AccessLevel level, DateTime validThrough, AccessInheritance inheritance, AccessType type, int[] typeIds)
        {
            _changeBuilder.AddAccessRecord(orgUnitId, level, validThrough, inheritance, type, typeIds);

            return this;
        }

        public IObjectBuilder RemoveAccessRights(int positionId)
        {
            // The predicate tests only OrgUnitId, so every record for that id matches, whatever
            // its level, type or inheritance.
            _changeBuilder.RemoveAccessRecords(record => record.OrgUnitId == positionId);
            return this;
        }

        public IObjectBuilder RemoveAccessRecords(Func<IAccessRecord, bool> predicate)
        {
            // Each raw record is wrapped as an SDK access record bound to this object's id before
            // the caller's predicate sees it. The predicate's result decides which records are
            // removed.
            _changeBuilder.RemoveAccessRecords(record => predicate(DataObjects.Create(record, _changeBuilder.Id)));
            return this;
        }

        public IObjectBuilder MakeSecret()
        {
            _changeBuilder.MakeSecret();
            return this;
        }

        public IObjectBuilder MakePublic()
        {
            _changeBuilder.MakePublic();
            return this;
        }

        public IObjectBuilder AddSourceFileRelation(Guid relatedObjectId)
        {
            // This builder does not support source-file or task attachment relations, and each of
            // these six methods throws NotSupportedException.
            throw new NotSupportedException();
        }

        public IObjectBuilder RemoveSourceFileRelation(Guid relatedObjectId)
        {
            throw new NotSupportedException();
        }

        public IObjectBuilder AddTaskInitiatorAttachmentRelation(Guid relatedObjectId)
        {
            throw new NotSupportedException();
        }

        public IObjectBuilder RemoveTaskInitiatorAttachmentRelation(Guid relatedObjectId)
        {
            throw new NotSupportedException();
        }

        public IObjectBuilder AddTaskMessageAttachmentRelation(Guid relatedObjectId)
        {
            throw new NotSupportedException();
        }

        public IObjectBuilder RemoveTaskMessageAttachmentRelation(Guid relatedObjectId)
        {
            throw new NotSupportedException();
        }

        public IObjectBuilder CreateFileSnapshot(string reason)
        {
            _changeBuilder.CreateSnapshot(reason);
            return this;
        }

        public IObjectBuilder MakeSnapshotActual(string reason, IFilesSnapshot snapshot)
        {
            if (snapshot is null)
            {
                throw new ArgumentNullException(nameof(snapshot));
            }

            // Each SDK file is converted to its data-layer DTO. Select is lazy, so the conversion
            // runs only when the change builder enumerates the sequence. snapshot.Created
            // identifies which snapshot becomes actual.
            _changeBuilder.MakeSnapshotActual(reason, snapshot.Files.Select(f => DataObjects.Convert(f).Dto), snapshot.Created);
            return this;
        }

        public IObjectBuilder AddSubscriber(int personId)
        {
            _changeBuilder.AddSubscriber(personId);
            return this;
        }

        public IObjectBuilder RemoveSubscriber(int personId)
        {
            _changeBuilder.RemoveSubscriber(personId);
            return this;
        }

        public IObjectBuilder SetIsDeleted(bool isDeleted)
        {
            // false always sets Alive, whatever the earlier state. For example, an object that is
            // InRecycleBin becomes Alive after SetIsDeleted(false).
            _changeBuilder.SetState(isDeleted ? ObjectState.DeletedPermanently : ObjectState.Alive);
            return this;
        }

        /// <summary>
        /// false sets Alive in the same way, even when the object was marked DeletedPermanently.
        /// </summary>
        public IObjectBuilder SetIsInRecycleBin(bool isInRecycleBin)
        {
            // Recycle-bin placement is stored as the InRecycleBin state.
            _changeBuilder.SetState(isInRecycleBin ? ObjectState.InRecycleBin : ObjectState.Alive);
            return this;
        }

        public IObjectBuilder SetParent(Guid parentId)
        {
            _changeBuilder.SetParent(parentId);
            return this;
        }

        public IObjectBuilder SetType(IType type)
        {
            // Only the type's Id is recorded, and nothing else from the IType.
            _changeBuilder.SetTypeId(type.Id);
            return this;
        }

        public IObjectBuilder SetCreator(int creatorId)
        {
            _changeBuilder.SetCreatorId(creatorId);
            return this;
        }

        public IObjectBuilder SetCreationDate(DateTime dateTime)
        {
            _changeBuilder.SetCreated(dateTime);
            return this;
        }

        public IObjectBuilder Lock()
        {
            _changeBuilder.Lock();
            return this;
        }

        public IObjectBuilder Unlock()
        {
            _changeBuilder.Unlock();
            return this;
        }

        public ISignatureModifier SetSignatures(Predicate<IFile> selectFilesPredicate)
        {
            // The returned modifier shares this builder's change builder, so signature edits
            // become part of the same pending change. Because it does not return this, the fluent
            // chain ends here.
            return new PluginSignatureModifier(selectFilesPredicate, _changeBuilder);
        }

        public IObjectBuilder SaveHistoryItem()
        {
            _changeBuilder.SaveHistoryItem();
            return this;
        }

        public IObjectBuilder SetFileState(Guid fileId, Guid toStateId, DateTime snapshotCreated)
        {
            // fileId and snapshotCreated together select the file within a snapshot. Both are
            // forwarded as given, along with the target state id.
            _changeBuilder.SetFileState(fileId, toStateId, snapshotCreated);

            return this;
        }

        /// <summary>
        /// Holds the null checks for name and stream shared by AddOrReplaceFile and
        /// ReplaceFileInSnapshot. The returned info reads from the caller's stream through a
        /// factory.
        /// </summary>
        private static DocumentInfo CreateDocumentInfo(string name, System.IO.Stream stream, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime)
        {
            if (name is null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (stream is null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            return new DocumentInfo(name, () => stream, creationTime, lastAccessTime, lastWriteTime);
        }

        /// <summary>
        /// PluginObjectModifierBase.Dispose calls this for every builder it created. The method
        /// releases nothing, since the builder owns no resources.
        /// </summary>
        public void Dispose() { }
    }
}
