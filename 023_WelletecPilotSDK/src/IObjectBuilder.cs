/*
 * Fluent editor for one data object: every mutator returns IObjectBuilder, so calls chain. It
 * covers attributes, relations, files and snapshots, access, secrecy, attachments, subscribers,
 * flags, parent, type, creator, locking and signatures. DataObject exposes the object being built.
 * IObjectModifier hands out builders from Create, Edit and Restore.
 */
using System;
using System.IO;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.SDK
{
    public interface IObjectBuilder
    {
        /// <summary>
        /// The overloads for each value type let attribute values keep their CLR type, and
        /// SetAttributeAsObject accepts a value whose static type is object.
        /// </summary>
        IObjectBuilder SetAttribute(string name, string value);
        IObjectBuilder SetAttribute(string name, int value);
        IObjectBuilder SetAttribute(string name, double value);
        IObjectBuilder SetAttribute(string name, DateTime value);
        IObjectBuilder SetAttribute(string name, Guid value);
        IObjectBuilder SetAttribute(string name, int[] value);
        IObjectBuilder SetAttribute(string name, decimal value);
        IObjectBuilder SetAttribute(string name, long value);
        IObjectBuilder SetAttribute(string name, string[] value);
        IObjectBuilder SetAttributeAsObject(string name, object value);
        IObjectBuilder RemoveAttribute(string name);
        /// <summary>
        /// Needs the source and target Guids and a version DateTime for the relation.
        /// </summary>
        IObjectBuilder AddRelation(string name, ObjectRelationType type, Guid sourceId, Guid targetId, DateTime versionId);
        IDataObject DataObject { get; }
        /// <summary>
        /// Takes a path. The stream overloads below take a name, a content stream and three file
        /// times instead.
        /// </summary>
        IObjectBuilder AddFile(string path);
        IObjectBuilder AddFile(string name, System.IO.Stream stream, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime);
        /// <summary>
        /// Same as the overload above, but it also returns the new file Guid through an out
        /// parameter, ready for RemoveFile or SetFileState.
        /// </summary>
        IObjectBuilder AddFile(string name, System.IO.Stream stream, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime, out Guid fileId);
        /// <summary>
        /// Adds into the snapshot identified by its creation DateTime and returns the new file
        /// Guid.
        /// </summary>
        IObjectBuilder AddFileInSnapshot(DateTime snapshotCreated, string name, System.IO.Stream stream, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime, out Guid fileId);
        /// <summary>
        /// Takes an existing IFile alongside the new name, stream and times.
        /// </summary>
        IObjectBuilder AddOrReplaceFile(string name, System.IO.Stream stream, IFile file, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime);
        IObjectBuilder ReplaceFileInSnapshot(DateTime snapshotCreated, Guid fileToReplace, string name, System.IO.Stream stream, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime);
        IObjectBuilder RemoveFile(Guid fileId);
        /// <summary>
        /// Position-keyed access rights, the counterpart of RemoveAccessRights(positionId).
        /// </summary>
        IObjectBuilder SetAccessRights(int positionId, AccessLevel level, DateTime validThrough, bool isInheritable);
        /// <summary>
        /// AddAccessRecords and AddAccessRecords2 share signatures, and their later overloads also
        /// take an int array of type ids.
        /// </summary>
        IObjectBuilder AddAccessRecords(int orgUnitId, AccessLevel level, DateTime validThrough, AccessInheritance inheritance, AccessType type);
        IObjectBuilder AddAccessRecords2(int orgUnitId, AccessLevel level, DateTime validThrough, AccessInheritance inheritance, AccessType type);
        IObjectBuilder AddAccessRecords(int orgUnitId, AccessLevel level, DateTime validThrough, AccessInheritance inheritance, AccessType type, int[] typeIds);
        IObjectBuilder AddAccessRecords2(int orgUnitId, AccessLevel level, DateTime validThrough, AccessInheritance inheritance, AccessType type, int[] typeIds);
        IObjectBuilder RemoveAccessRights(int positionId);
        /// <summary>
        /// Selects the records to remove with a predicate over IAccessRecord.
        /// </summary>
        IObjectBuilder RemoveAccessRecords(Func<IAccessRecord, bool> predicate);
        IObjectBuilder MakeSecret();
        IObjectBuilder MakePublic();
        IObjectBuilder AddSourceFileRelation(Guid relatedObjectId);
        IObjectBuilder RemoveSourceFileRelation(Guid relatedObjectId);
        IObjectBuilder AddTaskInitiatorAttachmentRelation(Guid relatedObjectId);
        IObjectBuilder RemoveTaskInitiatorAttachmentRelation(Guid relatedObjectId);
        IObjectBuilder AddTaskMessageAttachmentRelation(Guid relatedObjectId);
        IObjectBuilder RemoveTaskMessageAttachmentRelation(Guid relatedObjectId);
        /// <summary>
        /// Takes a reason string, the kind IFilesSnapshot.Reason exposes.
        /// </summary>
        IObjectBuilder CreateFileSnapshot(string reason);
        /// <summary>
        /// Takes an existing IFilesSnapshot plus a reason.
        /// </summary>
        IObjectBuilder MakeSnapshotActual(string reason, IFilesSnapshot snapshot);
        IObjectBuilder AddSubscriber(int personId);
        IObjectBuilder RemoveSubscriber(int personId);
        IObjectBuilder SetIsDeleted(bool isDeleted);
        IObjectBuilder SetIsInRecycleBin(bool isInRecycleBin);
        IObjectBuilder SetParent(Guid parentId);
        IObjectBuilder SetType(IType type);
        IObjectBuilder SetCreator(int creatorId);
        IObjectBuilder SetCreationDate(DateTime dateTime);
        /// <summary>
        /// Lock and Unlock take no arguments; IDataObject.LockInfo exposes the lock state.
        /// </summary>
        IObjectBuilder Lock();
        IObjectBuilder Unlock();
        /// <summary>
        /// Breaks the chain: it returns an ISignatureModifier for the files the predicate selects,
        /// not an IObjectBuilder.
        /// </summary>
        ISignatureModifier SetSignatures(Predicate<IFile> selectFilesPredicate);
        IObjectBuilder SaveHistoryItem();
        /// <summary>
        /// Moves a file to a state Guid within the snapshot given by its creation DateTime.
        /// </summary>
        IObjectBuilder SetFileState(Guid fileId, Guid toStateId, DateTime snapshotCreated);
    }
}
