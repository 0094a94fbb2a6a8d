/*
 * Guards the object modifier handed to plugins by checking each call's arguments and then
 * forwarding to the wrapped IObjectModifier, which does the real work. Create, Edit, Move and
 * Delete reject null arguments and any object whose State is not Loaded, so the inner modifier
 * only receives loaded objects. Apply is forwarded without checks. The instance is a
 * MarshalByRefObject exported through MEF as IObjectModifier.
 */
using System;
using System.ComponentModel.Composition;
using System.Security.Permissions;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.Plugin
{
    [Export(typeof(IObjectModifier))]
    public class ObjectModifier : MarshalByRefObject, IObjectModifier
    {
        private readonly IObjectModifier _objectModifier;

        public ObjectModifier(IObjectModifier objectModifier)
        {
            if (objectModifier == null) throw new ArgumentNullException("objectModifier");
            _objectModifier = objectModifier;
        }


        public IObjectBuilder Create(IDataObject parent, IType type)
        {
            // Only the parent's State is checked; the type just has to be non-null.
            if (parent == null) throw new ArgumentNullException("parent");
            if (type == null) throw new ArgumentNullException("type");
            if (parent.State != DataState.Loaded)
                throw new InvalidOperationException("parent is not loaded.");

            return _objectModifier.Create(parent, type);
        }

        public IObjectBuilder Edit(IDataObject @object)
        {
            if (@object == null) throw new ArgumentNullException("object");
            if (@object.State != DataState.Loaded)
                throw new InvalidOperationException("object is not loaded.");

            return _objectModifier.Edit(@object);
        }

        public void Move(IDataObject @object, IDataObject newParent)
        {
            if (@object == null) throw new ArgumentNullException("object");
            if (newParent == null) throw new ArgumentNullException("newParent");
            if (@object.State != DataState.Loaded)
                throw new InvalidOperationException("object is not loaded.");
            // Both ends of the move must be loaded. The object is checked first, so when neither
            // is loaded the exception names the object.
            if (newParent.State != DataState.Loaded)
                throw new InvalidOperationException("newParent is not loaded.");

            _objectModifier.Move(@object, newParent);
        }

        public void Delete(IDataObject @object)
        {
            if (@object == null) throw new ArgumentNullException("object");
            if (@object.State != DataState.Loaded)
                throw new InvalidOperationException("object is not loaded.");

            _objectModifier.Delete(@object);
        }

        public void Apply()
        {
            _objectModifier.Apply();
        }

        /// <summary>
        /// Returning null gives the remoting proxy an infinite lease, so it is not collected while
        /// the plugin still holds it.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
