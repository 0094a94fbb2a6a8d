/*
 * Collects pending edits to stored objects before they are sent. Each object id gets one change
 * builder in a shared map, created on first touch from the backend's current object or as a new
 * object, and reused by every later call, so several operations on one object merge into one
 * change. Operations that reparent, delete or link objects also edit the parent or target on the
 * other side. Ids of permanently deleted objects and their file ids are kept for the subclass to
 * report after commit; ClearChanges drops all of it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    public class ModifierBase : IModifierBase, IProvideChanges
    {
        /// <summary>
        /// One builder per object id; later edits find and extend it rather than starting from the
        /// stored state again.
        /// </summary>
        private readonly Dictionary<Guid, IObjectChangeBuilder> _builders = new Dictionary<Guid, IObjectChangeBuilder>();
        protected readonly Dictionary<Guid, HashSet<Guid>> _objectsIdsToDelete = new Dictionary<Guid, HashSet<Guid>>();
        private readonly IModifierBackend _backend;
        private readonly bool _isMinimalistic;

        /// <summary>
        /// Set by DeletePermanently and read by Modifier.Apply; stays null until a permanent delete
        /// is requested.
        /// </summary>
        protected IFileStorageProvider _fileStorageProvider;

        public ModifierBase(IModifierBackend backend, bool isMinimalistic)
        {
            _backend = backend;
            _isMinimalistic = isMinimalistic;
        }

        public IObjectChangeBuilder CreateObject(Guid id, Guid parentId, int typeId)
        {
            // The type id must be one the backend knows; otherwise ArgumentException is thrown
            // before anything is recorded.
            if (!_backend.GetTypes().ContainsKey(typeId)) throw new ArgumentException("typeId");

            var person = _backend.CurrentPerson();
            var newObj = new DObject
            {
                Id = id,
                ParentId = parentId,
                TypeId = typeId, 
                CreatorId = person.Id,
                Created = DateTime.UtcNow
            };

            newObj.AddCreatorAccess(person.MainPosition());

            var builder = ObjectChangeBuilder.CreateNew(newObj, _backend, this);
            // Registered before the parent is edited, so the new object and the parent's child
            // entry land in the same batch; an existing builder for this id is replaced.
            _builders[newObj.Id] = builder;

            // Guid.Empty means no parent, so no parent builder is touched.
            if (parentId != Guid.Empty)
            {
                var parent = EditObject(parentId);
                parent.AddChild(newObj.Id, newObj.TypeId);
            }

            return builder;
        }

        /// <summary>
        /// Revives an object by editing its existing record: state Alive, new parent, full access
        /// for the current person's main position inheriting over the whole subtree with no expiry,
        /// new type, creator and creation time.
        /// </summary>
        public IObjectChangeBuilder RestorePermanentlyDeletedObject(Guid id, Guid parentId, int typeId)
        {
            var posId = _backend.CurrentPerson().MainPosition();
            var builder = EditObject(id)
                .SetState(ObjectState.Alive)
                .SetParent(parentId)
                .AddAccessRecord(posId, AccessLevel.Full, DateTime.MaxValue, AccessInheritance.InheritWholeSubtree, AccessType.Allow)
                .SetTypeId(typeId)
                .SetCreatorId(_backend.CurrentPerson().Id)
                .SetCreated(DateTime.UtcNow);

            if (parentId != Guid.Empty)
            {
                var parent = EditObject(parentId);
                parent.AddChild(id, typeId);
            }

            return builder;
        }

        public IObjectChangeBuilder CreateShortcutObject(Guid id, Guid refObjectId, Guid parentId)
        {
            // The shortcut type is found by its full name; if none matches, the default pair has a
            // null Value.
            var shortCutType = _backend.GetTypes().FirstOrDefault(t => t.Value.Name == "Shortcut_E67517F1-93F5-4756-B651-133B816D43C8");

            var shortcutObject = CreateObject(id, parentId, shortCutType.Value.Id);
            shortcutObject.SetAttribute("Shortcut_object_id_CF11FD82-3D56-4DBC-B7F8-DF91CA1F9885", refObjectId.ToString());
            return shortcutObject;
        }

        public IObjectChangeBuilder CreateProjectFolder(Guid parentId, string title)
        {
            return CreateProjectFolder(Guid.NewGuid(), parentId, title);
        }

        public IObjectChangeBuilder CreateProjectFolder(Guid id, Guid parentId, string title)
        {
            // Looked up by name; a missing type yields MType.Null, whose id CreateObject then
            // checks against the backend's types.
            var type = GetType(_backend, "Project_folder");

            return CreateObject(id, parentId, type.Id).SetAttribute("$Title", title);
        }

        public IObjectChangeBuilder CreateProjectFile(Guid id, Guid parentId, string title)
        {
            var type = GetType(_backend, "File");

            return CreateObject(id, parentId, type.Id).SetAttribute("$Title", title);
        }

        public IObjectChangeBuilder RestoreDeletedProjectFile(Guid id, Guid parentId, string title)
        {
            var type = GetType(_backend, "File");

            return RestorePermanentlyDeletedObject(id, parentId, type.Id).SetAttribute("$Title", title);
        }

        public IObjectChangeBuilder EditObject(Guid id)
        {
            // The backend is queried only when no builder exists yet, so pending edits are never
            // overwritten by stored state.
            if (!_builders.TryGetValue(id, out var importObject))
                importObject = EditObject(_backend.GetObject(id));
            return importObject;
        }

        public IObjectChangeBuilder EditObject(INObject editedObject)
        {
            if (!_builders.TryGetValue(editedObject.Id, out var builder))
            {
                builder = ObjectChangeBuilder.EditExisting(editedObject, _backend, this, _isMinimalistic, false);
                _builders[editedObject.Id] = builder;
            }

            return builder;
        }

        /// <summary>
        /// Same as EditObject except the last flag passed to EditExisting is true; if a builder
        /// already exists it is returned as is, with its flag unchanged.
        /// </summary>
        public IObjectChangeBuilder MarkForPotentialChange(INObject obj)
        {
            if (!_builders.TryGetValue(obj.Id, out var builder))
            {
                builder = ObjectChangeBuilder.EditExisting(obj, _backend, this, _isMinimalistic, true);
                _builders[obj.Id] = builder;
            }

            return builder;
        }

        /// <summary>
        /// The old parent id is saved as an attribute before the parent link is cleared, and the
        /// parent's child entry is removed.
        /// </summary>
        public void MoveToRecycleBin(Guid id, Guid parentid, IFileStorageProvider fileStorageProvider = null)
        {
            var obj = EditObject(id)
                .SetState(ObjectState.InRecycleBin)
                .SetParent(Guid.Empty)
                .SetAttribute("Delete_source_EFED1D30-E3E2-49E1-BDF3-13C544DADE9F", parentid.ToString());

            if (parentid != Guid.Empty)
            {
                var parent = EditObject(parentid);
                parent.RemoveChild(id, obj.TypeId);
            }
        }

        public void MoveToRecycleBin(Guid id, IFileStorageProvider fileStorageProvider = null)
        {
            // The parent comes from the stored object, not from any pending move recorded in a
            // builder.
            var obj = _backend.GetObject(id);
            MoveToRecycleBin(id, obj.ParentId, null);
        }

        public IObjectChangeBuilder MoveFromRecycleBin(Guid id, Guid parentId)
        {
            var obj = EditObject(id);
            obj.SetState(ObjectState.Alive);
            // Move reads the builder's current parent; after a recycle-bin move made in this batch
            // that is Guid.Empty, so no old parent is edited.
            Move(id, parentId);
            return obj;
        }

        /// <summary>
        /// Each relation is added to the object the other one points at: relation2 goes onto
        /// relation1's target and the reverse.
        /// </summary>
        public void CreateLink(DRelation relation1, DRelation relation2)
        {
            EditObject(relation1.TargetId).AddRelation(relation2);
            EditObject(relation2.TargetId).AddRelation(relation1);
        }

        public void Move(Guid id, Guid newParentId)
        {
            var importedObject = EditObject(id);
            // Read before SetParent so the old parent's child entry can still be removed.
            var oldParentid = importedObject.ParentId;

            importedObject.SetParent(newParentId);

            if (oldParentid != Guid.Empty)
            {
                var parent = EditObject(oldParentid);
                parent.RemoveChild(id, importedObject.TypeId);
            }

            if (newParentId != Guid.Empty)
            {
                var newParent = EditObject(newParentId);
                newParent.AddChild(id, importedObject.TypeId);
            }
        }

        public void DeletePermanently(Guid id, Guid parentId, IFileStorageProvider fileStorageProvider)
        {
            _fileStorageProvider = fileStorageProvider;
            var obj = _backend.GetObject(id);

            var filesIds = new HashSet<Guid>();
            // File ids from all previous snapshots and the current one are gathered into a set, so
            // a file shared by several snapshots is listed once.
            foreach (var file in obj.PreviousFileSnapshots.SelectMany(snapshot => snapshot.Files))
                filesIds.Add(file.Id);
            foreach (var file in obj.ActualFileSnapshot.Files)
                filesIds.Add(file.Id);

            // A repeat call for the same id replaces its entry; the provider field likewise keeps
            // only the last one passed.
            _objectsIdsToDelete[id] = filesIds;

            var deleted = EditObject(id);
            deleted.SetState(ObjectState.DeletedPermanently).ClearRelations();
            if (parentId != Guid.Empty) EditObject(parentId).RemoveChild(id, deleted.TypeId);
        }

        public void DeletePermanently(Guid id, IFileStorageProvider fileStorageProvider)
        {
            var obj = _backend.GetObject(id);
            DeletePermanently(id, obj.ParentId, fileStorageProvider);
        }

        public void AddRelation(Guid objectOneId, Guid objectTwoId, RelationType relationType, string relationName)
        {
            // Both sides share one relation id, each side pointing at the other object.
            var relationId = Guid.NewGuid();

            EditObject(objectTwoId).AddRelation(new DRelation
            {
                Id = relationId,
                TargetId = objectOneId,
                Name = relationName,
                Type = relationType
            });

            EditObject(objectOneId).AddRelation(new DRelation
            {
                Id = relationId,
                TargetId = objectTwoId,
                Name = relationName,
                Type = relationType
            });
        }

        public void ReplaceSourceFileLink(Guid documentObjectId, Guid sourceObjectId)
        {
            // Only the document's SourceFiles relations are cleared; the matching entries on the
            // old source objects are left as they are.
            EditObject(documentObjectId).ClearRelations(RelationType.SourceFiles);
            AddRelation(documentObjectId, sourceObjectId, RelationType.SourceFiles, null);
        }

        public IObjectChangeBuilder CreatePublishRelation(Guid ecmDocId, string reason, Guid sourceFileId, DateTime lastFileChangedDate, bool createSnapshot = true)
        {
            var document = EditObject(ecmDocId);
            // With createSnapshot true the snapshot is made first; the source side's VersionId is
            // later read from the document's actual snapshot as it stands after that.
            if (createSnapshot) document.CreateSnapshot(reason);
            var relationId = Guid.NewGuid();
            document.AddRelation(new DRelation
            {
                Id = relationId,
                TargetId = sourceFileId,
                Type = RelationType.Publish,
                VersionId = lastFileChangedDate
            });

            var importedSource = EditObject(sourceFileId);
            importedSource.AddRelation(new DRelation
            {
                Id = relationId,
                TargetId = ecmDocId,
                Type = RelationType.Publish,
                VersionId = document.Change.New.ActualFileSnapshot.Created
            });

            return document;
        }

        public bool AnyChanges()
        {
            return GetChanges().Any();
        }

        protected INType GetType(IModifierBackend backend, string name)
        {
            return backend.GetTypes().Values.FirstOrDefault(x => x.Name == name) ?? MType.Null;
        }

        public void ClearChanges()
        {
            // Drops all builders and the delete list; Modifier.Apply calls this after a successful
            // commit.
            _builders.Clear();
            _objectsIdsToDelete.Clear();
        }

        public IModifierBackend Backend => _backend;

        public IEnumerable<INChange> GetChanges()
        {
            return ((IProvideChanges) this).Changes.Values;
        }

        /// <summary>
        /// A new filtering view over the live builder map on each access, so only dirty builders
        /// count as changes.
        /// </summary>
        IReadOnlyDictionary<Guid, INChange> IProvideChanges.Changes => new DirtyChanges(_builders);
    }
}
