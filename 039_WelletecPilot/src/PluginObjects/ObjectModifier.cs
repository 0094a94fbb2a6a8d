/*
 * Guards an object modifier that plugins use to stage changes to data objects. Most methods check
 * their arguments first, rejecting null references and Guid.Empty ids and requiring passed objects
 * to be in the Loaded state, and then forward to the wrapped modifier. A failed check throws
 * before the wrapped modifier is called, so it never sees a rejected call. Apply, Clear and the
 * Guid-parent Create overload forward with no checks.
 */
using System;
using System.ComponentModel.Composition;
using System.Security.Permissions;
using Welletec.Pilot.SDK;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.PluginObjects
{
    [Export(typeof(IObjectModifier))]
    public class ObjectModifier : MarshalByRefObject, IObjectModifier, IDisposable
    {
        private readonly IObjectModifier _objectModifier;

        public ObjectModifier(IObjectModifier modifier)
        {
            // A null modifier fails here at construction rather than on the first forwarded call.
            _objectModifier = modifier ?? throw new ArgumentNullException("modifier");
        }

        /// <summary>
        /// Hands out the wrapped instance itself, so callers who use it skip every check in this
        /// class.
        /// </summary>
        public IObjectModifier SourceObjectModifier => _objectModifier;

        public IObjectBuilder Create(IDataObject parent, IType type)
        {
            if (parent == null)
                throw new ArgumentNullException("parent");
            if (type == null)
                throw new ArgumentNullException("type");

            return _objectModifier.Create(parent, type);
        }

        public IObjectBuilder Create(Guid id, IDataObject parent, IType type)
        {
            // Guid.Empty is rejected as an id. For example, Create(Guid.Empty, folder, type)
            // throws ArgumentException before parent or type is examined.
            if (id == Guid.Empty)
                throw new ArgumentException("id");
            if (parent == null)
                throw new ArgumentNullException("parent");
            if (type == null)
                throw new ArgumentNullException("type");

            return _objectModifier.Create(id, parent, type);
        }

        /// <summary>
        /// Only id and type are checked, so parentId reaches the wrapped modifier as given,
        /// Guid.Empty included.
        /// </summary>
        public IObjectBuilder CreateById(Guid id, Guid parentId, IType type)
        {
            if (id == Guid.Empty)
                throw new ArgumentException("id");
            if (type == null)
                throw new ArgumentNullException("type");

            return _objectModifier.CreateById(id, parentId, type);
        }

        public IObjectBuilder Edit(IDataObject @object)
        {
            if (@object == null)
                throw new ArgumentNullException("object");

            // Being non-null is not enough: an object in any DataState other than Loaded throws
            // InvalidOperationException.
            if (@object.State != DataState.Loaded)
                throw new InvalidOperationException("object is not loaded.");

            return _objectModifier.Edit(@object);
        }

        public IObjectBuilder EditById(Guid objectId)
        {
            if (objectId == Guid.Empty)
                throw new ArgumentException("objectId");

            return _objectModifier.EditById(objectId);
        }

        public void Move(IDataObject @object, IDataObject newParent)
        {
            if (@object == null)
                throw new ArgumentNullException("object");

            if (newParent == null)
                throw new ArgumentNullException("newParent");

            // Both ends of the move must be loaded. The object is checked first, so if neither is
            // loaded the message names the object.
            if (@object.State != DataState.Loaded)
                throw new InvalidOperationException("object is not loaded.");

            if (newParent.State != DataState.Loaded)
                throw new InvalidOperationException("newParent is not loaded.");

            _objectModifier.Move(@object, newParent);
        }

        /// <summary>
        /// Only objectId must be non-empty; newParentId is forwarded as given.
        /// </summary>
        public void MoveById(Guid objectId, Guid newParentId)
        {
            if (objectId == Guid.Empty)
                throw new ArgumentException("objectId");

            _objectModifier.MoveById(objectId, newParentId);
        }

        public void Delete(IDataObject @object)
        {
            if (@object == null)
                throw new ArgumentNullException("object");

            if (@object.State != DataState.Loaded)
                throw new InvalidOperationException("object is not loaded.");

            _objectModifier.Delete(@object);
        }

        public void DeleteById(Guid objectId)
        {
            if (objectId == Guid.Empty)
                throw new ArgumentException("objectId");

            _objectModifier.DeleteById(objectId);
        }

        public void ChangeState(IDataObject @object, ObjectState state)
        {
            if (@object == null)
                throw new ArgumentNullException("object");

            if (@object.State != DataState.Loaded)
                throw new InvalidOperationException("object is not loaded.");

            _objectModifier.ChangeState(@object, state);
        }

        /// <summary>
        /// Unlike CreateById, both ids here must be non-empty.
        /// </summary>
        public IObjectBuilder Restore(Guid objectId, Guid parentId)
        {
            if (objectId == Guid.Empty)
                throw new ArgumentException("objectId");

            if (parentId == Guid.Empty)
                throw new ArgumentException("parentId");

            return _objectModifier.Restore(objectId, parentId);
        }

        public void DeletePermanently(Guid objectId)
        {
            if (objectId == Guid.Empty)
                throw new ArgumentException("objectId");

            _objectModifier.DeletePermanently(objectId);
        }

        /// <summary>
        /// The checks run in the order id, parentId, type, and the first one that fails decides
        /// which exception is thrown.
        /// </summary>
        public IObjectBuilder RestorePermanentlyDeletedObject(Guid id, Guid parentId, IType type)
        {
            if (id == Guid.Empty)
                throw new ArgumentException("id");
            if (parentId == Guid.Empty)
                throw new ArgumentException("parentId");
            if (type == null)
                throw new ArgumentNullException("type");

            return _objectModifier.RestorePermanentlyDeletedObject(id, parentId, type);
        }

        public void Apply()
        {
            _objectModifier.Apply();
        }

        [SecurityPermission(SecurityAction.Demand, Infrastructure = true)]
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Disposing this wrapper disposes the wrapped modifier as well. The wrapped modifier must
        /// implement IDisposable, or the cast throws InvalidCastException.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)_objectModifier).Dispose();
        }

        public void Clear()
        {
            _objectModifier.Clear();
        }

        public void CreateLink(IRelation relation1, IRelation relation2)
        {
            // Relations get null checks only; no state is checked for them.
            if (relation1 == null)
                throw new ArgumentNullException("relation1");

            if (relation2 == null)
                throw new ArgumentNullException("relation2");

            _objectModifier.CreateLink(relation1, relation2);
        }

        public void RemoveLink(IDataObject obj, IRelation relation)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            if (relation == null)
                throw new ArgumentNullException("relation");

            _objectModifier.RemoveLink(obj, relation);
        }

        /// <summary>
        /// Forwards without the checks its other Create overloads make, so a Guid.Empty parent or a
        /// null type reaches the wrapped modifier as given.
        /// </summary>
        public IObjectBuilder Create(Guid parent, IType type)
        {
            return _objectModifier.Create(parent, type);
        }
    }
}
