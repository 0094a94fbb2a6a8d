/*
 * Collects object changes before they are applied. Creating, restoring, editing and marking
 * objects return an IObjectChangeBuilder for further settings, while relations, links, moves,
 * recycle-bin moves and permanent deletions are void calls. AnyChanges and ClearChanges query and
 * reset what is pending, and the IProvideChanges base exposes it.
 */
namespace Welletec.Pilot.DataModifier
{
    using System;

    using Welletec.Pilot.DataClasses;

    public interface IModifierBase : IProvideChanges
    {
        IObjectChangeBuilder CreateObject(Guid id, Guid parentId, int typeId);

        /// <summary>
        /// Takes the same arguments as CreateObject: id, parent id and type id.
        /// </summary>
        IObjectChangeBuilder RestorePermanentlyDeletedObject(Guid id, Guid parentId, int typeId);

        IObjectChangeBuilder CreateShortcutObject(Guid id, Guid refObjectId, Guid parentId);

        IObjectChangeBuilder CreateProjectFile(Guid id, Guid parentId, string filename);

        IObjectChangeBuilder CreateProjectFolder(Guid id, Guid parentId, string name);

        IObjectChangeBuilder RestoreDeletedProjectFile(Guid id, Guid parentId, string title);

        IObjectChangeBuilder EditObject(Guid id);

        IObjectChangeBuilder EditObject(INObject editedObject);

        /// <summary>
        /// Unlike CreateObject, this starts from an existing INObject rather than an id.
        /// </summary>
        IObjectChangeBuilder MarkForPotentialChange(INObject obj);

        void AddRelation(Guid objectOneId, Guid objectTwoId, RelationType relationType, string relationName);

        void CreateLink(DRelation relation1, DRelation relation2);

        void Move(Guid id, Guid guid);

        /// <summary>
        /// Both recycle-bin overloads make the file storage provider optional and null by default;
        /// one of them also takes an explicit parent id.
        /// </summary>
        void MoveToRecycleBin(Guid id, Guid parentId, IFileStorageProvider fileStorageProvider = null);

        void MoveToRecycleBin(Guid id, IFileStorageProvider fileStorageProvider = null);

        IObjectChangeBuilder MoveFromRecycleBin(Guid id, Guid parentId);

        /// <summary>
        /// Unlike the recycle-bin calls, permanent deletion always requires a file storage provider
        /// argument, with or without a parent id.
        /// </summary>
        void DeletePermanently(Guid id, Guid parentId, IFileStorageProvider fileStorageProvider);
        void DeletePermanently(Guid id, IFileStorageProvider fileStorageProvider);

        void ReplaceSourceFileLink(Guid id, Guid sourceFileId);

        /// <summary>
        /// createSnapshot defaults to true, so callers must pass false explicitly to turn it off.
        /// </summary>
        IObjectChangeBuilder CreatePublishRelation(
            Guid ecmDocId,
            string reason,
            Guid sourceFileId,
            DateTime lastFileChangedDate,
            bool createSnapshot = true);

        bool AnyChanges();

        void ClearChanges();

        /// <summary>
        /// Exposes the IModifierBackend behind this modifier.
        /// </summary>
        IModifierBackend Backend { get; }
    }
}
