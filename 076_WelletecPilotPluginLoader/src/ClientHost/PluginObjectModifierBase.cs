/*
 * Exposes a data-layer IModifierBase to plugins as an SDK IObjectModifier. The create, edit and
 * restore calls check their SDK arguments, ask the modifier for a change builder, and wrap it in a
 * PluginObjectBuilder that shares this instance's file storage and backend. Every wrapper is kept
 * in a list and disposed along with this object. Move, delete, state and link calls act on the
 * modifier directly. Changes exposes the pending edits, Clear drops them, and Apply is left to
 * subclasses because the base version throws.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.PluginLoader.CrossDomainObjects;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using ObjectState = Welletec.Pilot.DataClasses.ObjectState;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    public class PluginObjectModifierBase : IObjectModifier, IDisposable, IProvideChanges
    {
        private readonly IModifierBase _modifier;
        private readonly IFileStorage _fileStorage;
        private readonly IModifierBackend _backend;
        /// <summary>
        /// Holds every builder returned by CreateBuilder. Entries are only ever added, and the list
        /// is emptied of meaning only when Dispose runs over it.
        /// </summary>
        private readonly List<IDisposable> _disposables = new List<IDisposable>();

        /// <summary>
        /// modifier and fileStorage are required. backend may be null and is passed as given to
        /// every builder.
        /// </summary>
        public PluginObjectModifierBase(IModifierBase modifier, IFileStorage fileStorage, IModifierBackend backend)
        {
            _modifier = modifier ?? throw new ArgumentNullException(nameof(modifier));
            _fileStorage = fileStorage ?? throw new ArgumentNullException(nameof(fileStorage));
            _backend = backend;
        }
        public IModifierBase SourceModifier => _modifier;
        public IObjectBuilder Create(IDataObject parent, IType type)
        {
            // Each call gets a new random Guid, so two calls never target the same object.
            return Create(Guid.NewGuid(), parent, type);
        }

        public IObjectBuilder Create(Guid id, IDataObject parent, IType type)
        {
            if (parent is null)
            {
                throw new ArgumentNullException(nameof(parent));
            }

            if (type is null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // Parent and type are reduced to their ids. Unlike Edit, this does not check the
            // parent's load state.
            var builder = _modifier.CreateObject(id, parent.Id, type.Id);
            return CreateBuilder(builder);
        }

        public IObjectBuilder CreateById(Guid id, Guid parentId, IType type)
        {
            if (type is null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // Only type is validated here. parentId is passed on even when it is Guid.Empty.
            var builder = _modifier.CreateObject(id, parentId, type.Id);
            return CreateBuilder(builder);
        }

        public IObjectBuilder Edit(IDataObject @object)
        {
            if (@object is null)
            {
                throw new ArgumentNullException(nameof(@object));
            }

            // An object can be edited only when its State is Loaded. Any other state throws before
            // the modifier is touched.
            if (@object.State != DataState.Loaded)
            {
                throw new InvalidOperationException("@object is not loaded.");
            }

            var builder = _modifier.EditObject(@object.Id);

            return CreateBuilder(builder);
        }

        public IObjectBuilder EditById(Guid objectId)
        {
            if (objectId == Guid.Empty)
            {
                throw new ArgumentException(nameof(objectId));
            }

            var builder = _modifier.EditObject(objectId);

            return CreateBuilder(builder);
        }

        public void Move(IDataObject @object, IDataObject newParent)
        {
            if (@object is null)
            {
                throw new ArgumentNullException(nameof(@object));
            }

            if (newParent is null)
            {
                throw new ArgumentNullException(nameof(newParent));
            }

            // Both the object and the new parent must be Loaded. The checks run in order, so an
            // unloaded object is reported before an unloaded parent.
            if (@object.State != DataState.Loaded)
            {
                throw new InvalidOperationException("@object is not loaded.");
            }

            if (newParent.State != DataState.Loaded)
            {
                throw new InvalidOperationException("newParent is not loaded.");
            }

            _modifier.Move(@object.Id, newParent.Id);
        }

        public void MoveById(Guid objectId, Guid newParentId)
        {
            if (objectId == Guid.Empty)
            {
                throw new ArgumentException(nameof(objectId));
            }

            // Only objectId is checked, and newParentId is passed on as given.
            _modifier.Move(objectId, newParentId);
        }

        public void Delete(IDataObject @object)
        {
            if (@object is null)
            {
                throw new ArgumentNullException(nameof(@object));
            }

            if (@object.State != DataState.Loaded)
            {
                throw new InvalidOperationException("@object is not loaded.");
            }

            // Delete goes through DeleteById, so it moves the object to the recycle bin rather
            // than removing it permanently.
            DeleteById(@object.Id);
        }

        public void DeleteById(Guid objectId)
        {
            if (objectId == Guid.Empty)
            {
                throw new ArgumentException(nameof(objectId));
            }

            _modifier.MoveToRecycleBin(objectId, null);
        }

        public void ChangeState(IDataObject @object, ObjectState state)
        {
            if (@object is null)
            {
                throw new ArgumentNullException(nameof(@object));
            }

            if (@object.State != DataState.Loaded)
            {
                throw new InvalidOperationException("@object is not loaded.");
            }

            // The builder from EditObject is used directly and is not wrapped. It therefore never
            // enters the disposal list.
            _modifier.EditObject(@object.Id).SetState((DataClasses.ObjectState)(byte)state);
        }

        public IObjectBuilder Restore(Guid objectId, Guid parentId)
        {
            // There is no Guid.Empty check here. The returned builder lets the caller go on
            // editing the restored object.
            var builder = _modifier.MoveFromRecycleBin(objectId, parentId);
            return CreateBuilder(builder);
        }

        public void DeletePermanently(Guid objectId)
        {
            if (objectId == Guid.Empty)
            {
                throw new ArgumentException(nameof(objectId));
            }

            // Unlike recycle-bin deletion, permanent deletion passes the file storage to the
            // modifier.
            _modifier.DeletePermanently(objectId, _fileStorage);
        }

        public IObjectBuilder RestorePermanentlyDeletedObject(Guid id, Guid parentId, IType type)
        {
            var builder = _modifier.RestorePermanentlyDeletedObject(id, parentId, type.Id);
            return CreateBuilder(builder);
        }

        public virtual void Apply()
        {
            // PluginObjectModifier overrides this method. The base class only gathers changes.
            throw new NotSupportedException();
        }
        public void Clear()
        {
            // This drops pending changes only. Builders already handed out stay in the disposal
            // list.
            _modifier.ClearChanges();
        }

        public void CreateLink(IRelation relation1, IRelation relation2)
        {
            // Each relation is copied field by field, including SourceRelationId. The type is
            // mapped by member name, so Enum.Parse throws ArgumentException for a name with no
            // match in RelationType.
            var r1 = new DRelation
            {
                Id = relation1.Id,
                Name = relation1.Name,
                TargetId = relation1.TargetId,
                Type = (RelationType)Enum.Parse(typeof(RelationType), relation1.Type.ToString()),
                VersionId = relation1.VersionId,
                SourceRelationId = relation1.SourceRelationId
            };


            var r2 = new DRelation
            {
                Id = relation2.Id,
                Name = relation2.Name,
                TargetId = relation2.TargetId,
                Type = (RelationType)Enum.Parse(typeof(RelationType), relation2.Type.ToString()),
                VersionId = relation2.VersionId,
                SourceRelationId = relation2.SourceRelationId
            };

            _modifier.CreateLink(r1, r2);
        }

        public void RemoveLink(IDataObject obj, IRelation relation)
        {
            // The same relation id is removed from both the source object and the target object.
            // Example: for a link from A to B stored under id R, A drops R and then B, its
            // TargetId, drops R.
            _modifier.EditObject(obj.Id).RemoveRelationById(relation.Id);
            _modifier.EditObject(relation.TargetId).RemoveRelationById(relation.Id);
        }

        public IObjectBuilder Create(Guid parent, IType type)
        {
            // This overload takes a bare parent id, and it checks neither that id nor type before
            // use.
            var builder = _modifier.CreateObject(Guid.NewGuid(), parent, type.Id);
            return CreateBuilder(builder);
        }

        protected PluginObjectBuilder CreateBuilder(IObjectChangeBuilder builder)
        {
            var objectBuilder = new PluginObjectBuilder(builder, _fileStorage, _backend);
            // The builder is registered here so that Dispose reaches every builder this instance
            // created.
            _disposables.Add(objectBuilder);
            return objectBuilder;
        }

        public void Dispose()
        {
            // Disposes each tracked builder in creation order. The list itself is not emptied.
            _disposables.ForEach(x => x.Dispose());
        }

        /// <summary>
        /// This is read straight from the modifier, so it reflects edits made through any builder
        /// since the last Clear.
        /// </summary>
        public IReadOnlyDictionary<Guid, INChange> Changes => _modifier.Changes;
    }
}
