/*
 * Decorates another IModifierBase so that each change passed through it is also recorded by object
 * id. Every mutating call first adds the ids it touches to a set and then delegates with the same
 * arguments. Those ids are the object and, for most calls, its parent, the other relation end or
 * the source file. ChangesByThisModifier filters the inner modifier's shared change dictionary
 * down to entries whose new object id is in that set. This separates changes made through this
 * wrapper from others made on the same modifier. Queries, AnyChanges, ClearChanges and Backend
 * pass straight through.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Server.Extensions
{
    class ExtensionModifier : IModifierBase
    {
        private readonly IModifierBase _modifier;
        /// <summary>
        /// Ids touched through this wrapper; the set ignores repeats, so editing one object twice
        /// records it once.
        /// </summary>
        private readonly HashSet<Guid> _changedByModifier = new HashSet<Guid>();
      
        public ExtensionModifier(IModifierBase modifier)
        {
            _modifier = modifier;
        }

        /// <summary>
        /// Rebuilt on every read by scanning all inner changes. If A was edited here and B directly
        /// on the inner modifier, only A's Dto is returned. Because parent ids are recorded too, a
        /// parent's change is included whenever the dictionary holds one.
        /// </summary>
        public IReadOnlyList<DChange> ChangesByThisModifier => Changes.Values
            .Where(x => _changedByModifier.Contains(x.New.Id)).Select(x => x.Dto).ToList();

        /// <summary>
        /// The inner modifier's dictionary, including changes not made through this wrapper.
        /// </summary>
        public IReadOnlyDictionary<Guid, INChange> Changes => _modifier.Changes;

        public IObjectChangeBuilder CreateObject(Guid id, Guid parentId, int typeId)
        {
            // Unlike the other create calls below, only the new id is recorded, not the parent.
            _changedByModifier.Add(id);
            return _modifier.CreateObject(id, parentId, typeId);
        }

        public IObjectChangeBuilder RestorePermanentlyDeletedObject(Guid id, Guid parentId, int typeId)
        {
            _changedByModifier.Add(id);
            _changedByModifier.Add(parentId);
            return _modifier.RestorePermanentlyDeletedObject(id, parentId, typeId);
        }

        public IObjectChangeBuilder CreateShortcutObject(Guid id, Guid refObjectId, Guid parentId)
        {
            _changedByModifier.Add(id);
            _changedByModifier.Add(parentId);
            return _modifier.CreateShortcutObject(id, refObjectId, parentId);
        }

        public IObjectChangeBuilder CreateProjectFile(Guid id, Guid parentId, string filename)
        {
            _changedByModifier.Add(id);
            _changedByModifier.Add(parentId);
            return _modifier.CreateProjectFile(id, parentId, filename);
        }

        public IObjectChangeBuilder CreateProjectFolder(Guid id, Guid parentId, string name)
        {
            _changedByModifier.Add(id);
            _changedByModifier.Add(parentId);
            return _modifier.CreateProjectFolder(id, parentId, name);
        }

        public IObjectChangeBuilder RestoreDeletedProjectFile(Guid id, Guid parentId, string title)
        {
            _changedByModifier.Add(id);
            _changedByModifier.Add(parentId);
            return _modifier.RestoreDeletedProjectFile(id, parentId, title);
        }

        public IObjectChangeBuilder EditObject(Guid id)
        {
            _changedByModifier.Add(id);
            return _modifier.EditObject(id);
        }

        public IObjectChangeBuilder EditObject(INObject editedObject)
        {
            _changedByModifier.Add(editedObject.Id);
            return _modifier.EditObject(editedObject);
        }

        public IObjectChangeBuilder MarkForPotentialChange(INObject obj)
        {
            _changedByModifier.Add(obj.Id);
            return _modifier.MarkForPotentialChange(obj);
        }

        public void AddRelation(Guid objectOneId, Guid objectTwoId, RelationType relationType, string relationName)
        {
            _changedByModifier.Add(objectOneId);
            _changedByModifier.Add(objectTwoId);
            _modifier.AddRelation(objectOneId, objectTwoId, relationType, relationName);
        }

        /// <summary>
        /// Records the target id of each relation; no source id is added.
        /// </summary>
        public void CreateLink(DRelation relation1, DRelation relation2)
        {
            _changedByModifier.Add(relation1.TargetId);
            _changedByModifier.Add(relation2.TargetId);
            _modifier.CreateLink(relation1, relation2);
        }

        public void Move(Guid id, Guid newParentId)
        {
            _changedByModifier.Add(id);
            _changedByModifier.Add(newParentId);
            _modifier.Move(id, newParentId);
        }

        public void MoveToRecycleBin(Guid id, Guid parentId, IFileStorageProvider fileStorageProvider = null)
        {
            _changedByModifier.Add(id);
            _changedByModifier.Add(parentId);
            _modifier.MoveToRecycleBin(id, parentId, fileStorageProvider);
        }

        /// <summary>
        /// Overloads without a parent id throw, so every recycle-bin move through this wrapper also
        /// records the parent.
        /// </summary>
        public void MoveToRecycleBin(Guid id, IFileStorageProvider fileStorageProvider = null)
        {
            throw new NotSupportedException("Use overload with parentId instead");
        }

        public IObjectChangeBuilder MoveFromRecycleBin(Guid id, Guid parentId)
        {
            _changedByModifier.Add(id);
            _changedByModifier.Add(parentId);
            return _modifier.MoveFromRecycleBin(id, parentId);
        }

        public void DeletePermanently(Guid id, Guid parentId, IFileStorageProvider fileStorageProvider)
        {
            _changedByModifier.Add(id);
            _changedByModifier.Add(parentId);
            _modifier.DeletePermanently(id, parentId, fileStorageProvider);
        }

        /// <summary>
        /// Same rule as the recycle-bin overload: permanent deletion requires the parent id.
        /// </summary>
        public void DeletePermanently(Guid id, IFileStorageProvider fileStorageProvider)
        {
            throw new NotSupportedException("Use overload with parentId instead");
        }

        /// <summary>
        /// The source file id is recorded as well, so its change counts if the inner modifier
        /// produces one.
        /// </summary>
        public void ReplaceSourceFileLink(Guid id, Guid sourceFileId)
        {
            _changedByModifier.Add(id);
            _changedByModifier.Add(sourceFileId);
            _modifier.ReplaceSourceFileLink(id, sourceFileId);
        }

        /// <summary>
        /// Both the document and its source file are recorded before the publish relation is built.
        /// </summary>
        public IObjectChangeBuilder CreatePublishRelation(Guid ecmDocId, string reason, Guid sourceFileId, DateTime lastFileChangedDate, bool createSnapshot = true)
        {
            _changedByModifier.Add(ecmDocId);
            _changedByModifier.Add(sourceFileId);
            return _modifier.CreatePublishRelation(ecmDocId, reason, sourceFileId, lastFileChangedDate, createSnapshot);
        }       

        /// <summary>
        /// Answers for all inner changes, not only those made through this wrapper.
        /// </summary>
        public bool AnyChanges()
        {
            return _modifier.AnyChanges();
        }

        /// <summary>
        /// Clears only the inner modifier; recorded ids stay in the set, so a later change to the
        /// same object is still counted here.
        /// </summary>
        public void ClearChanges()
        {
            _modifier.ClearChanges();
        }

        public IModifierBackend Backend => _modifier.Backend;
    }
}
