/*
 * Adapts a plugin-side listener to the client core's listener interface, passing on only the
 * changed ids it was created for. It derives from MarshalByRefObject and disables lease expiry, so
 * calls into it can cross application domains without it being disconnected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Permissions;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.PluginObjects;
using IObjectsListener = Welletec.Pilot.PluginObjects.IObjectsListener;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    public class ObjectsListenerWrapper : MarshalByRefObject, ClientCore.IObjectsListener
    {
        private readonly IObjectsListener _listener;
        public Guid[] Ids { get; private set; }

        public ObjectsListenerWrapper(IEnumerable<Guid> ids, IObjectsListener listener)
        {
            // Copied once, so later changes to the caller's sequence don't alter the filter.
            Ids = ids.ToArray();
            _listener = listener;
        }
        
        public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            // Yields only ids present in both, without duplicates: Ids {A,B} and incoming {B,C}
            // give {B}. The notification type is dropped, and the listener is still called when
            // nothing matches.
            var intersect = Ids.Intersect(ids);
            _listener.Notify(intersect);
        }

        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            // A null lease keeps the remoted object alive for the domain's lifetime.
            return  null;
        }
    }
}
