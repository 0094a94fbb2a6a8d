/*
 * Wraps another modifier, forwards each change call to it, and records the ids of the objects each
 * call touches, so that ChangesByThisModifier can pick out of the shared change set only the
 * entries whose new object was touched through this wrapper. Changes, AnyChanges, ClearChanges and
 * Backend pass straight through, so they reflect the wrapped modifier's whole state, including
 * changes made through it by other callers. The two recycle-bin and deletion overloads without a
 * parent id throw, which forces callers onto the overloads that also record the parent.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using System;
using System.Collections.Generic;
using System.Linq;
using IModifierBase = Welletec.Pilot.DataModifier.IModifierBase;

namespace Welletec.Pilot.Server.Extensions
{
    internal class ExtensionModifier : IModifierBase, IProvideChanges
    {
        /// <summary>
        /// The modifier that actually builds and holds the changes; every call that is not refused
        /// is delegated here after its ids are recorded.
        /// </summary>
        private readonly IModifierBase _modifier;
        /// <summary>
        /// Ids touched through this wrapper, including parents, move targets, relation targets and
        /// source files, not only the objects being created or edited. Adding an id twice keeps a
        /// single entry.
        /// </summary>
        private readonly HashSet<Guid> _changedByModifier = new HashSet<Guid>();

        public ExtensionModifier(IModifierBase modifier)
        {
            _modifier = modifier;
        }

        /// <summary>
        /// Builds a new list on each read by filtering the wrapped Changes on x.New.Id. Example:
        /// after Move(A, P2), with the wrapped Changes holding entries for A, P2 and Q, the list
        /// holds the two DTOs for A and P2 but not Q.
        /// </summary>
        public IReadOnlyList<DChange> ChangesByThisModifier =>
            Changes.Values.Where(x => _changedByModifier.Contains(x.New.Id)).Select(x => x.Dto).ToList();

        #region IProvideChanges
        public IReadOnlyDictionary<Guid, INChange> Changes => _modifier.Changes;
        #endregion

        #region IModifierBase
        /// <summary>
        /// Only the new id is recorded here, unlike the other creation methods, so the parent's
        /// change entry is reported only if some other call recorded the parent.
        /// </summary>
        public IObjectChangeBuilder CreateObject(Guid id, Guid parentId, int typeId)
        {
            _changedByModifier.Add(id);
            return _modifier.CreateObject(id, parentId, typeId);
        }

        /// <summary>
        /// The parent is recorded as well, since restoring a child into it can produce a change
        /// entry for the parent too.
        /// </summary>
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

        /// <summary>
        /// Reads editedObject.Id before delegating, so a null object throws here rather than in the
        /// wrapped modifier.
        /// </summary>
        public IObjectChangeBuilder EditObject(INObject editedObject)
        {
            _changedByModifier.Add(editedObject.Id);
            return _modifier.EditObject(editedObject);
        }

        /// <summary>
        /// The object is recorded even though the change is only potential, so any entry the
        /// wrapped modifier keeps for it appears in ChangesByThisModifier.
        /// </summary>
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
        /// Records the TargetId of each relation, so both ends of the link are reported.
        /// </summary>
        public void CreateLink(DRelation relation1, DRelation relation2)
        {
            _changedByModifier.Add(relation1.TargetId);
            _changedByModifier.Add(relation2.TargetId);
            _modifier.CreateLink(relation1, relation2);
        }

        /// <summary>
        /// The new parent is recorded; the old parent is not known here, so its change entry is not
        /// attributed to this wrapper.
        /// </summary>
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
        /// Refused so that every move to the recycle bin goes through the overload that also
        /// records the parent id.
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
        /// Refused for the same reason as the recycle-bin overload without a parent id.
        /// </summary>
        public void DeletePermanently(Guid id, IFileStorageProvider fileStorageProvider)
        {
            throw new NotSupportedException("Use overload with parentId instead");
        }

        /// <summary>
        /// The source file is recorded alongside the object whose link is replaced.
        /// </summary>
        public void ReplaceSourceFileLink(Guid id, Guid sourceFileId)
        {
            _changedByModifier.Add(id);
            _changedByModifier.Add(sourceFileId);
            _modifier.ReplaceSourceFileLink(id, sourceFileId);
        }

        public IObjectChangeBuilder CreatePublishRelation(Guid ecmDocId, string reason, Guid sourceFileId,
            DateTime lastFileChangedDate, bool createSnapshot = true)
        {
            _changedByModifier.Add(ecmDocId);
            _changedByModifier.Add(sourceFileId);
            return _modifier.CreatePublishRelation(ecmDocId, reason, sourceFileId, lastFileChangedDate, createSnapshot);
        }

        /// <summary>
        /// Reports on the wrapped modifier's whole change set, not only on changes made through
        /// this wrapper.
        /// </summary>
        public bool AnyChanges() => _modifier.AnyChanges();

        #endregion

        #region IProvideBackend

        /// <summary>
        /// Clears the wrapped modifier's changes; the set of recorded ids is left as it is.
        /// </summary>
        public void ClearChanges() => _modifier.ClearChanges();
        public IModifierBackend Backend => _modifier.Backend;

        #endregion
    }
}
