/*
 * Declares a modifier that gathers object edits (creating, restoring, moving, recycle-bin and
 * permanent deletion, relations, links, state) and submits them through Apply, which returns a
 * Guid. Most creation and edit methods return an IObjectChangeBuilder for further changes to that
 * object, while AnyChanges and ClearChanges check for and discard pending changes.
 */
using System;
using Welletec.Pilot.Client;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.ClientCore
{
    public interface IModifier
    {
        Guid Apply();
        IObjectChangeBuilder CreateObject(Guid id, Guid parentId, INType type);
        IObjectChangeBuilder CreateObject(Guid id, Guid parentId, int typeId);
        IObjectChangeBuilder RestorePermanentlyDeletedObject(Guid id, Guid parentId, int typeId);
        IObjectChangeBuilder CreateShortcutObject(Guid id, Guid refObjectId, Guid parentId);
        IObjectChangeBuilder CreateProjectFile(Guid id, Guid parentId, string filename);
        IObjectChangeBuilder CreateProjectFolder(Guid id, Guid parentId, string name);
        IObjectChangeBuilder RestoreDeletedProjectFile(Guid id, Guid parentId, string title);
        IObjectChangeBuilder EditObject(Guid id);
        /// <summary>
        /// Overload that takes an already loaded INObject instead of its id.
        /// </summary>
        IObjectChangeBuilder EditObject(INObject editedObject);
        void AddRelation(Guid objectOneId, Guid objectTwoId, RelationType relationType, string relationName);
        void CreateLink(DRelation relation1, DRelation relation2);
        void Move(Guid id, Guid guid);
        void MoveToRecycleBin(Guid id, Guid parentId);
        /// <summary>
        /// Overload of MoveToRecycleBin without an explicit parent id.
        /// </summary>
        void MoveToRecycleBin(Guid id);
        IObjectChangeBuilder MoveFromRecycleBin(Guid id, Guid parentId);
        void DeletePermanently(Guid id, Guid parentId, IFileStorage fileStorage);
        /// <summary>
        /// Overload of DeletePermanently without an explicit parent id.
        /// </summary>
        void DeletePermanently(Guid id, IFileStorage fileStorage);
        void ReplaceSourceFileLink(Guid id, Guid sourceFileId);
        bool AnyChanges();
        void ClearChanges();
        void ChangeState(Guid id, ObjectState state);

    }
}
