/*
 * Declares a builder for changes to a single object, identified by Id, TypeId and ParentId, whose
 * result is read through the inherited IChangeHost members as a change plus new file ids. Apart
 * from the file methods, which return the added INFile, DeleteFile, which returns nothing, and
 * GetNewObject, every method returns IObjectChangeBuilder, so calls can be chained. The changes
 * cover files, snapshots, children, attributes, relations, subscribers, access rights, secrecy,
 * locking, state, numerators, signatures and creation metadata.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.Client
{
    public interface IObjectChangeBuilder : IChangeHost
    {
        INObject GetNewObject();
        Guid Id { get; }
        int TypeId { get; }
        Guid ParentId { get; }

        /// <summary>
        /// add new file to storage
        /// </summary>
        INFile AddFile(IDocumentInfo document, IFileStorage fileStorage);

        /// <summary>
        /// add new file (ready to add in storage)
        /// </summary>
        INFile AddLocalFile(Guid id, string name, DateTime created, DateTime accessed, DateTime modified,
            IFileStorage fileStorage);
        /// <summary>
        /// Adds a file already described by a DFile record, unlike AddFile, which reads a document
        /// source, and AddLocalFile, which takes an explicit id, name and timestamps.
        /// </summary>
        INFile AddExistingFile(DFile file, IFileStorage fileStorage);

        void DeleteFile(Guid fileId);
        IObjectChangeBuilder CreateSnapshot(string snapshotReason);
        /// <summary>
        /// Each child is given by its id and type id, the same kind of int as this builder's
        /// TypeId.
        /// </summary>
        IObjectChangeBuilder AddChild(Guid id, int typeId);
        IObjectChangeBuilder RemoveChild(Guid id, int typeId);
        IObjectChangeBuilder ClearAttributes();
        IObjectChangeBuilder SetAttribute(string key, DValue value);
        IObjectChangeBuilder SetAttributes(IEnumerable<KeyValuePair<string, DValue>> attributes);
        IObjectChangeBuilder SetIsSecret(bool isSecret);
        IObjectChangeBuilder AddRelation(DRelation relation);
        IObjectChangeBuilder AddRelations(IEnumerable<DRelation> relations);
        IObjectChangeBuilder RemoveRelationById(Guid relationId);
        /// <summary>
        /// Clears relations of the given RelationType, whereas RemoveRelationById removes one
        /// relation.
        /// </summary>
        IObjectChangeBuilder ClearRelations(RelationType relationType);
        IObjectChangeBuilder AddSubscriber(int personId);
        IObjectChangeBuilder RemoveSubscriber(int personId);
        IObjectChangeBuilder SetSmartFolderAttributes(string title, string criteria, Guid guid);
        IObjectChangeBuilder SetParent(Guid id);
        IObjectChangeBuilder RemoveAttribute(string name);
        IObjectChangeBuilder MakeSnapshotActual(string reason, IEnumerable<DFile> files);
        IObjectChangeBuilder ImproveAccessRights(int position, AccessLevel level);
        /// <summary>
        /// Unlike ImproveAccessRights, also takes an expiry time and whether the right is
        /// inheritable.
        /// </summary>
        IObjectChangeBuilder SetAccessRights(int positionId, AccessLevel level, DateTime validThrough, bool isInheritable);
        IObjectChangeBuilder RemoveAccess(int positionId);
        IObjectChangeBuilder RemoveAllDirectiveAccessRights(int positionId);
        IObjectChangeBuilder MakePublic();
        IObjectChangeBuilder MakeSecret();
        IObjectChangeBuilder Lock();
        IObjectChangeBuilder Unlock();
        IObjectChangeBuilder SetState(ObjectState newState);
        IObjectChangeBuilder RegisterNumerators();
        /// <summary>
        /// The predicate picks which of the object's files receives the signature.
        /// </summary>
        IObjectChangeBuilder AddSignature(Predicate<INFile> findFile, DSignature signature);
        IObjectChangeBuilder SetSignatures(Predicate<INFile> findFile, IEnumerable<DSignature> signatures);
        IObjectChangeBuilder SetSign(Guid requestId, string sign);
        IObjectChangeBuilder SetTypeId(int typeId);
        IObjectChangeBuilder SetCreatorId(int personId);
        IObjectChangeBuilder SetCreated(DateTime created);
    }
}
