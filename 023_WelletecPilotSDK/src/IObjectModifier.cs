/*
 * Collects object changes. Create, Edit and Restore hand out IObjectBuilders, while Move, Delete,
 * ChangeState and the link methods take their arguments directly. Apply and Clear take no
 * arguments.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.SDK
{
    public interface IObjectModifier
    {
        IObjectBuilder Create(IDataObject parent, IType type);
        IObjectBuilder Create(Guid id, IDataObject parent, IType type);
        /// <summary>
        /// The ById variants take Guids where their counterparts take IDataObject instances.
        /// </summary>
        IObjectBuilder CreateById(Guid id, Guid parentId, IType type);
        IObjectBuilder Edit(IDataObject @object);
        IObjectBuilder EditById(Guid objectId);
        void Move(IDataObject @object, IDataObject newParent);
        void MoveById(Guid objectId, Guid newParentId);
        void Delete(IDataObject @object);
        void DeleteById(Guid objectId);
        void ChangeState(IDataObject @object, ObjectState state);
        IObjectBuilder Restore(Guid objectId, Guid parentId);
        void DeletePermanently(Guid objectId);
        /// <summary>
        /// Needs the type again, as Create does, whereas Restore takes only ids.
        /// </summary>
        IObjectBuilder RestorePermanentlyDeletedObject(Guid id, Guid parentId, IType type);
        void Apply();
        void Clear();
        void CreateLink(IRelation relation1, IRelation relation2);
        void RemoveLink(IDataObject obj, IRelation relation);
        /// <summary>
        /// Takes the parent as a Guid, unlike the Create overloads above that take an IDataObject.
        /// </summary>
        IObjectBuilder Create(Guid parent, IType type);
    }
}
