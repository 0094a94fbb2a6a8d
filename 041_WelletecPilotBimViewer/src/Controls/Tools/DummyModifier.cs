/*
 * IObjectModifier implementation in which every member, Dispose included, throws
 * NotImplementedException. An instance can be handed to code that needs an IObjectModifier, but
 * any call on it fails.
 */
using System;
using Welletec.Pilot.SDK;
using ObjectState = Welletec.Pilot.DataClasses.ObjectState;

namespace Welletec.Pilot.BimViewer.Controls.Tools
{
    public class DummyModifier: IObjectModifier
    {
        /// <summary>
        /// Dispose throws as well, so a using block around an instance raises
        /// NotImplementedException on leaving the block, even if nothing else was called.
        /// </summary>
        public void Dispose()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Each Create overload and CreateById throws before touching its arguments, so null
        /// parents or types make no difference to the outcome.
        /// </summary>
        public IObjectBuilder Create(IDataObject parent, IType type)
        {
            throw new NotImplementedException();
        }

        public IObjectBuilder Create(Guid id, IDataObject parent, IType type)
        {
            throw new NotImplementedException();
        }

        public IObjectBuilder CreateById(Guid id, Guid parentId, IType type)
        {
            throw new NotImplementedException();
        }

        public IObjectBuilder Edit(IDataObject @object)
        {
            throw new NotImplementedException();
        }

        public IObjectBuilder EditById(Guid objectId)
        {
            throw new NotImplementedException();
        }

        public void Move(IDataObject @object, IDataObject newParent)
        {
            throw new NotImplementedException();
        }

        public void MoveById(Guid objectId, Guid newParentId)
        {
            throw new NotImplementedException();
        }

        public void Delete(IDataObject @object)
        {
            throw new NotImplementedException();
        }

        public void DeleteById(Guid objectId)
        {
            throw new NotImplementedException();
        }

        public void ChangeState(IDataObject @object, ObjectState state)
        {
            throw new NotImplementedException();
        }

        public IObjectBuilder Restore(Guid objectId, Guid parentId)
        {
            throw new NotImplementedException();
        }

        public void DeletePermanently(Guid objectId)
        {
            throw new NotImplementedException();
        }

        public IObjectBuilder RestorePermanentlyDeletedObject(Guid id, Guid parentId, IType type)
        {
            throw new NotImplementedException();
        }

        public void Apply()
        {
            throw new NotImplementedException();
        }

        public void Clear()
        {
            throw new NotImplementedException();
        }

        public void CreateLink(IRelation relation1, IRelation relation2)
        {
            throw new NotImplementedException();
        }

        public void RemoveLink(IDataObject obj, IRelation relation)
        {
            throw new NotImplementedException();
        }

        public IObjectBuilder Create(Guid parent, IType type)
        {
            throw new NotImplementedException();
        }
    }
}
