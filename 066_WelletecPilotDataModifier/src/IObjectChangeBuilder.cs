using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    /// <summary>
    /// Applies changes & builds commit object.
    /// </summary>
    public interface IObjectChangeBuilder : IChangeHost
    {
        /// <summary>
        /// Returns new object state as result after building all changes
        /// </summary>
        /// <returns>New instance of object with changes</returns>
        INObject GetNewObject();

        /// <summary>
        /// Id of currently changing object
        /// </summary>
        Guid Id { get; }
        /// <summary>
        /// TypeId of currently changing object
        /// </summary>
        int TypeId { get; }
        /// <summary>
        /// Id of currently changing object parent
        /// </summary>
        Guid ParentId { get; }

        /// <summary>
        /// Adds new file to the object
        /// </summary>
        /// <param name="document">Data of new file <see cref="IDocumentInfo"/></param>
        /// <returns>New interface of added file</returns>
        INFile AddFile(IDocumentInfo document, IFileStorageProvider fileStorageProvider);
        /// <summary>
        /// Adds a new file to the version of the object identified by its snapshot creation time
        /// rather than to the current version.
        /// </summary>
        INFile AddFileInSnapshot(DateTime snapshotCreated, IDocumentInfo document, IFileStorageProvider fileStorageProvider);
        /// <summary>
        /// Attaches an already existing file description to the object instead of building one from
        /// document data.
        /// </summary>
        INFile AddExistingFile(DFile file);
        /// <summary>
        /// Adds a file from local data with the given id and its created, accessed and modified
        /// times, read through the given storage provider.
        /// </summary>
        INFile AddLocalFile(Guid id, string name, DateTime created, DateTime accessed, DateTime modified, IFileStorageProvider fileStorageProvider);

        /// <summary>
        /// Replaces the file with the given id inside the version identified by its creation time,
        /// and returns the file that takes its place.
        /// </summary>
        INFile ReplaceFileInSnapshot(DateTime snapshotCreated, Guid fileToReplace, IDocumentInfo document, IFileStorageProvider fileStorageProvider);

        /// <summary>
        /// Deletes existing file from the object
        /// </summary>
        /// <param name="fileId">File to be deleted</param>
        void DeleteFile(Guid fileId);

        /// <summary>
        /// Clears current list of attributes for the object
        /// </summary>
        IObjectChangeBuilder ClearAttributes();

        /// <summary>
        /// Creates a new object snapshot
        /// </summary>
        /// <param name="snapshotReason">Reason of the snapshot creation</param>
        /// <returns>The change builder interface</returns>
        IObjectChangeBuilder CreateSnapshot(string snapshotReason);

        /// <summary>
        /// Add a new child object
        /// </summary>
        /// <param name="id">Id of the child object</param>
        /// <param name="typeId">TypeId of the child object</param>
        /// <returns>The change builder interface</returns>
        IObjectChangeBuilder AddChild(Guid id, int typeId);

        /// <summary>
        /// Remove an existing child object
        /// </summary>
        /// <param name="id">Id of the child object</param>
        /// <param name="typeId">TypeId of the child object</param>
        /// <returns>The change builder interface</returns>
        IObjectChangeBuilder RemoveChild(Guid id, int typeId);

        /// <summary>
        /// Sets an attribute of the object
        /// </summary>
        /// <param name="key">Attribute name</param>
        /// <param name="value"><see cref="DValue"/> attribute value</param>
        /// <returns>The change builder interface</returns>
        IObjectChangeBuilder SetAttribute(string key, DValue value);

        /// <summary>
        /// Set or add range of new attribute to the object
        /// </summary>
        /// <param name="attributes">IEnumerable of attributes wait for adding to the object</param>
        /// <returns>The change builder interface</returns>
        IObjectChangeBuilder SetAttributes(IEnumerable<KeyValuePair<string, DValue>> attributes);

        /// <summary>
        /// Set object security property
        /// </summary>
        /// <param name="isSecret">new security property</param>
        /// <returns>The change builder interface</returns>
        IObjectChangeBuilder SetIsSecret(bool isSecret);

        /// <summary>
        /// Add new relation to the object
        /// </summary>
        /// <param name="relation">new relation to the object</param>
        /// <returns>The change builder interface</returns>
        IObjectChangeBuilder AddRelation(DRelation relation);

        /// <summary>
        /// Remove relation by relation id
        /// </summary>
        /// <param name="relationId">id of deleted relation</param>
        /// <returns>The change builder interface</returns>
        IObjectChangeBuilder RemoveRelationById(Guid relationId);

        /// <summary>
        /// Remove relations from the object
        /// </summary>
        /// <param name="relatedObjectIds">Related object ids wait for deleting</param>
        /// <param name="relationType">Relation type wait for deleting</param>
        /// <returns>The change builder interface</returns>
        IObjectChangeBuilder RemoveRelations(IEnumerable<Guid> relatedObjectIds, RelationType relationType);

        /// <summary>
        /// Add new range of relations to the object
        /// </summary>
        /// <param name="relatedObjectIds">Related object ids wait for adding to the object</param>
        /// <param name="relationType">Type of relation</param>
        /// <returns>The change builder interface</returns>
        IObjectChangeBuilder AddRelations(IEnumerable<Guid> relatedObjectIds, RelationType relationType);

        /// <summary>
        /// Clear relations of the object, which has appropriate relation type
        /// </summary>
        /// <param name="relationType">Type of relations for clear</param>
        /// <returns>The change builder interface</returns>
        IObjectChangeBuilder ClearRelations(RelationType relationType);

        /// <summary>
        /// Clear relations of the object
        /// </summary>
        /// <returns>The change builder interface</returns>
        IObjectChangeBuilder ClearRelations();

        /// <summary>
        /// Add a new subscriber to the object
        /// </summary>
        /// <param name="personId">The subscriber</param>
        /// <returns>The change builder interface</returns>
        IObjectChangeBuilder AddSubscriber(int personId);

        /// <summary>
        /// Remove a subscriber from the object
        /// </summary>
        /// <param name="personId">The subscriber</param>
        /// <returns>The change builder interface</returns>
        IObjectChangeBuilder RemoveSubscriber(int personId);

        /// <summary>
        /// Set a new values for smart folder
        /// </summary>
        /// <param name="title">The title of smart folder</param>
        /// <param name="criteria">The search criteria for smart folder</param>
        /// <param name="guid">Id for smart folder</param>
        /// <returns>The change builder interface</returns>
        IObjectChangeBuilder SetSmartFolderAttributes(string title, string criteria, Guid guid);

        /// <summary>
        /// Set a new parent
        /// </summary>
        /// <param name="id">Id of object parent</param>
        /// <returns>The change builder interface</returns>
        IObjectChangeBuilder SetParent(Guid id);

        /// <summary>
        /// Remove attribute by name
        /// </summary>
        /// <param name="name">Name of attribute for deleting</param>
        /// <returns>The change builder interface</returns>
        IObjectChangeBuilder RemoveAttribute(string name);

        /// <summary>
        /// Makes the version dated versionDate the current one, using the given files and recording
        /// the given reason.
        /// </summary>
        IObjectChangeBuilder MakeSnapshotActual(string reason, IEnumerable<DFile> files, DateTime versionDate);

        /// <summary>
        /// Add new access to the object
        /// </summary>
        /// <param name="positionId">Organisation unit id</param>
        /// <param name="level">Access level</param>
        /// <param name="validThrough">Access will be removed after specifying date</param>
        /// <param name="inheritance">Access inheritance context</param>
        /// <returns>The change builder interface</returns>
        IObjectChangeBuilder AddAccessRecord(int positionId, AccessLevel level, DateTime validThrough, AccessInheritance inheritance = AccessInheritance.None, AccessType type = AccessType.Allow, int[] typeIds = null);

        /// <summary>
        /// Remove object access
        /// </summary>
        /// <param name="predicate">Selects access records to be removed</param>
        /// <returns>The change builder interface</returns>
        IObjectChangeBuilder RemoveAccessRecords(Func<AccessRecord, bool> predicate);

        /// <summary>
        /// Set public object access 
        /// </summary>
        /// <returns>The change builder interface</returns>
        IObjectChangeBuilder MakePublic();

        /// <summary>
        /// Set secret object access 
        /// </summary>
        /// <returns>The change builder interface</returns>
        IObjectChangeBuilder MakeSecret();

        /// <summary>
        /// Set locked object access 
        /// </summary>
        /// <returns>The change builder interface</returns>
        IObjectChangeBuilder Lock();

        /// <summary>
        /// Set unlocked object access 
        /// </summary>
        /// <returns>The change builder interface</returns>
        IObjectChangeBuilder Unlock();

        /// <summary>
        /// Change a state to requested
        /// </summary>
        /// <param name="newState">Requested state</param>
        /// <returns></returns>
        IObjectChangeBuilder SetState(ObjectState newState);

        /// <summary>
        /// Registers the numerators of the object as part of this change.
        /// </summary>
        IObjectChangeBuilder RegisterNumerators();

        /// <summary>
        /// Adds the signature request to the files that match the predicate.
        /// </summary>
        IObjectChangeBuilder AddSignatureRequest(Predicate<INFile> findFile, DSignatureRequest signatureRequest);

        /// <summary>
        /// Removes the matching signature requests from the matching files and reports through the
        /// out value how many were removed.
        /// </summary>
        IObjectChangeBuilder RemoveSignatureRequest(Predicate<INFile> findFile, Predicate<DSignatureRequest> findSignatureRequest, out int removedSignatureRequestsCount);

        /// <summary>
        /// Sets the signature requests of the files that match the predicate to the given sequence.
        /// </summary>
        IObjectChangeBuilder SetSignatureRequests(Predicate<INFile> findFile, IEnumerable<DSignatureRequest> signatureRequests);

        /// <summary>
        /// The following setters each change one field of the signature request with the given id.
        /// </summary>
        IObjectChangeBuilder SetSignToSignatureRequest(Guid requestId, string sign);
        IObjectChangeBuilder SetPublicKeyOidToSignatureRequest(Guid requestId, string publicKeyOid);
        IObjectChangeBuilder SetLastSignCadesTypeToSignatureRequest(Guid requestId, CadesType cadesType);
        IObjectChangeBuilder SetIsAdvancementRequiredToSignatureRequest(Guid requestId, bool isAdvancementNeeded);

        /// <summary>
        /// Changes the type of the object, which is also reported by TypeId.
        /// </summary>
        IObjectChangeBuilder SetTypeId(int typeId);

        /// <summary>
        /// Sets the creator of the object by person id.
        /// </summary>
        IObjectChangeBuilder SetCreatorId(int personId);

        /// <summary>
        /// Sets the creation time of the object.
        /// </summary>
        IObjectChangeBuilder SetCreated(DateTime created);
        /// <summary>
        /// Saves a history item for the object as part of this change.
        /// </summary>
        IObjectChangeBuilder SaveHistoryItem();

        /// <summary>
        /// Отмечает объект таким, каким будто у него были внесены изменения. Используется, если нужно заставить очередь синхронизации отправлять объект
        /// </summary>
        /// <returns></returns>
        IObjectChangeBuilder ForceIsDirty();

        /// <summary>
        /// Adds the given injected file id to the files that match the predicate.
        /// </summary>
        IObjectChangeBuilder AddInjectedFile(Predicate<INFile> findFile, Guid injectedFileId);

        /// <summary>
        /// Copies the relation onto the file identified by its id and creation time.
        /// </summary>
        IObjectChangeBuilder CopyRelation(Guid fileId, DateTime fileCreated, DRelation relationToCopy);

        /// <summary>
        /// Устанавливает состояние файла объекта, поиск файла по идентификатору
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="toStateId"></param>
        /// <param name="snapshotCreated"></param>
        /// <returns></returns>
        IObjectChangeBuilder SetFileState(Guid fileId, Guid toStateId, DateTime snapshotCreated);
    }
}
