/*
 * Collects pending edits to backend objects, one change builder per object id, and sends them all
 * together in one Apply call. Create, restore, move, recycle, relation and delete methods all go
 * through EditObject. EditObject reuses the cached builder for an id, or builds one from the
 * backend's copy of the object, so repeated edits to one object add up in one change. Parent
 * bookkeeping happens alongside: attaching or detaching a child also edits the parent's builder
 * through AddChild or RemoveChild. Apply sends every change and new file id under a fresh
 * operation id, clears stored file ids for objects queued for permanent deletion, then empties the
 * pending state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.ClientCore
{
    public class Modifier : IModifier
    {
        protected readonly IBackend _backend;
        /// <summary>
        /// Holds only the storage passed to the latest DeletePermanently call, and Apply uses it
        /// for every queued id.
        /// </summary>
        private IFileStorage _fileStorage = null;
        /// <summary>
        /// Pending builders keyed by object id, kept across calls until Apply or ClearChanges
        /// empties them.
        /// </summary>
        protected readonly Dictionary<Guid, IObjectChangeBuilder> _builders = new Dictionary<Guid, IObjectChangeBuilder>();
        /// <summary>
        /// Ids queued by DeletePermanently; after a successful Apply, their actual file ids are
        /// cleared in _fileStorage.
        /// </summary>
        private readonly HashSet<Guid> _objectsIdsToDelete = new HashSet<Guid>();

        public Modifier(IBackend backend)
        {
            _backend = backend;
        }

        public IObjectChangeBuilder CreateObject(Guid id, Guid parentId, INType type)
        {
            var o = new DObject { Id = id, ParentId = parentId, TypeId = type.Id, CreatorId = _backend.CurrentPerson().Id, Created = DateTime.UtcNow };
            var builder = ObjectChangeBuilder.CreateNew(o, _backend);
            // The builder is registered before the parent is edited, so a later EditObject(id)
            // returns it instead of asking the backend for an object that does not exist there
            // yet.
            _builders[o.Id] = builder;
            EditObject(parentId).AddChild(o.Id, o.TypeId);
            return builder;
        }

        public IObjectChangeBuilder CreateObject(Guid id, Guid parentId, int typeId)
        {
            var type = _backend.GetTypes()[typeId];
            return CreateObject(id, parentId, type);
        }

        public IObjectChangeBuilder RestorePermanentlyDeletedObject(Guid id, Guid parentId, int typeId)
        {
            // The restored object gets Admin rights for the current person's main position, with
            // DateTime.MaxValue as the expiry.
            var mainPos = _backend.CurrentPerson().MainPosition();
            // EditObject(id) falls back to the backend, so the object must be loadable there or
            // already have a pending builder.
            var builder = EditObject(id)
                .SetState(ObjectState.Alive)
                .SetParent(parentId)
                .SetAccessRights(mainPos, AccessLevel.Admin, DateTime.MaxValue, true)
                .SetTypeId(typeId)
                .SetCreatorId(_backend.CurrentPerson().Id)
                .SetCreated(DateTime.UtcNow);
            EditObject(parentId).AddChild(id, typeId);
            return builder;
        }

        public IObjectChangeBuilder CreateShortcutObject(Guid id, Guid refObjectId, Guid parentId)
        {
            var shortcutType = _backend.GetTypes().FirstOrDefault(t => t.Value.Name == "Shortcut_E67517F1-93F5-4756-B651-133B816D43C8");
            var parent = _backend.GetObject(parentId);
            var builder = CreateObject(id, parentId, shortcutType.Value);
            // The attribute stores the referenced object's id as a string.
            builder.SetAttribute("Shortcut_object_id_CF11FD82-3D56-4DBC-B7F8-DF91CA1F9885", refObjectId.ToString());
            return builder;
        }

        public IObjectChangeBuilder CreateProjectFolder(Guid parentId, string title)
        {
            return CreateProjectFolder(Guid.NewGuid(), parentId, title);
        }

        public IObjectChangeBuilder CreateProjectFolder(Guid id, Guid parentId, string title)
        {
            // When no type has this name, GetType returns MType.Null instead of null.
            var type = GetType(_backend, "Project_folder");
            return CreateObject(id, parentId, type).SetAttribute("Title 4C281306-E329-423A-AF45-7B39EC30273F", title);
        }

        public IObjectChangeBuilder CreateProjectFile(Guid id, Guid parentId, string title)
        {
            var type = GetType(_backend, "File");
            return CreateObject(id, parentId, type).SetAttribute("Title 4C281306-E329-423A-AF45-7B39EC30273F", title);
        }

        public IObjectChangeBuilder RestoreDeletedProjectFile(Guid id, Guid parentId, string title)
        {
            var type = GetType(_backend, "File");
            return RestorePermanentlyDeletedObject(id, parentId, type.Id).SetAttribute("Title 4C281306-E329-423A-AF45-7B39EC30273F", title);
        }

        public IObjectChangeBuilder EditObject(Guid id)
        {
            IObjectChangeBuilder builder;
            // When no builder is pending for this id, the object is loaded from the backend and a
            // builder is cached for it.
            if (!_builders.TryGetValue(id, out builder))
                builder = EditObject(_backend.GetObject(id));
            return builder;
        }

        public IObjectChangeBuilder EditObject(INObject editedObject)
        {
            // Empty objects are rejected before a builder is created or cached.
            if (editedObject.IsEmpty())
                throw new ArgumentException("editedObject");

            IObjectChangeBuilder builder;
            if (!_builders.TryGetValue(editedObject.Id, out builder))
            {
                builder = Client.ObjectChangeBuilder.EditExisting(editedObject, _backend);
                _builders[editedObject.Id] = builder;
            }

            return builder;
        }

        public void MoveToRecycleBin(Guid id, Guid parentid)
        {
            // Detaches the object by clearing its parent, and records the former parent id as a
            // string attribute.
            var builder = EditObject(id)
                .SetState(ObjectState.Deleted)
                .SetParent(Guid.Empty)
                .SetAttribute("Delete_source_EFED1D30-E3E2-49E1-BDF3-13C544DADE9F", parentid.ToString());

            EditObject(parentid).RemoveChild(id, builder.TypeId);
        }

        public void MoveToRecycleBin(Guid id)
        {
            // Takes the parent id stored in the backend, not any pending parent in a builder.
            var eo = _backend.GetObject(id);
            MoveToRecycleBin(id, eo.ParentId);
        }

        public IObjectChangeBuilder MoveFromRecycleBin(Guid id, Guid parentId)
        {
            // After MoveToRecycleBin the builder's ParentId is Guid.Empty, so Move skips
            // RemoveChild and only adds the object to the new parent.
            var builder = EditObject(id).SetState(ObjectState.Alive);
            Move(id, parentId);
            return builder;
        }

        public void CreateLink(DRelation relation1, DRelation relation2)
        {
            // The object each relation targets receives the other relation, so each side ends up
            // holding the entry that points across.
            EditObject(relation1.TargetId).AddRelation(relation2);
            EditObject(relation2.TargetId).AddRelation(relation1);
        }

        public void Move(Guid id, Guid newParentId)
        {
            var builder = EditObject(id);
            // Read before SetParent overwrites it; Guid.Empty means there is no old parent to
            // detach from.
            var previousParentId = builder.ParentId;
            builder.SetParent(newParentId);
            if (previousParentId != Guid.Empty)
            {
                EditObject(previousParentId).RemoveChild(id, builder.TypeId);
            }

            EditObject(newParentId).AddChild(id, builder.TypeId);
        }

        public void DeletePermanently(Guid id, Guid parentId, IFileStorage fileStorage)
        {
            _fileStorage = fileStorage;
            _objectsIdsToDelete.Add(id);
            // The object is only marked Deleting here; file id cleanup waits for Apply.
            var builder = EditObject(id).SetState(ObjectState.Deleting);
            if (parentId != Guid.Empty)
                EditObject(parentId).RemoveChild(id, builder.TypeId);
        }

        public void DeletePermanently(Guid id, IFileStorage fileStorage)
        {
            var eo = _backend.GetObject(id);
            DeletePermanently(id, eo.ParentId, fileStorage);
        }

        public void AddRelation(Guid objectOneId, Guid objectTwoId, RelationType relationType, string relationName)
        {
            // Both sides share one relation id, and each entry targets the other object.
            var directLinkId = Guid.NewGuid();
            EditObject(objectTwoId).AddRelation(new DRelation { Id = directLinkId, TargetId = objectOneId, Name = relationName, Type = relationType });
            EditObject(objectOneId).AddRelation(new DRelation { Id = directLinkId, TargetId = objectTwoId, Name = relationName, Type = relationType });
        }

        public void ReplaceSourceFileLink(Guid documentObjectId, Guid sourceObjectId)
        {
            // Only the document's Source relations are cleared first, so the document keeps just
            // the new link; the old source objects are left unchanged.
            EditObject(documentObjectId).ClearRelations(RelationType.Source);
            AddRelation(documentObjectId, sourceObjectId, RelationType.Source, null);
        }

        public bool AnyChanges()
        {
            // Returns true as soon as any builder is registered; it does not look at what each
            // Change contains.
            return _builders.Select(x => x.Value.Change).ToList().Any();
        }

        public void ChangeState(Guid id, ObjectState state)
        {
            EditObject(id).SetState(state);
        }

        public Guid Apply()
        {
            var operationId = Guid.NewGuid();
            var changes = _builders.Select(x => x.Value.Change).ToList();
            var newFiles = _builders.SelectMany(x => x.Value.NewFileIds);
            // Nothing reaches the backend when no builders are pending.
            if (!changes.Any())
            {
                throw new InvalidOperationException("There are no changes to apply");
            }

            _backend.Apply(operationId, changes, newFiles);

            // Runs only after _backend.Apply returns; if Apply throws, the builders and queued ids
            // are kept.
            foreach (var id in _objectsIdsToDelete)
                _fileStorage?.ClearActualFileId(id);

            // Resets the pending state so the next batch starts empty.
            _builders.Clear();
            _objectsIdsToDelete.Clear();
            return operationId;
        }

        protected INType GetType(IBackend backend, string name)
        {
            return backend.GetTypes().Values.FirstOrDefault(x => x.Name == name) ?? MType.Null;
        }

        public void ClearChanges()
        {
            // Drops only the builders; queued deletion ids stay in _objectsIdsToDelete until the
            // next Apply.
            _builders.Clear();
        }
    }
}
