/*
 * Carries one notification about an object: changeset, title, optional user id, time, type id,
 * change kind, name and message text, as a settable object passed by reference across domains.
 */
using System;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects.CrossDomainObjects
{
    public class PluginNotification : MarshalByRefObject, INotification
    {
        public Guid ObjectId { get; set; }
        public long ChangesetId { get; set; }
        public string Title { get; set; }
        public int? UserId { get; set; }
        public DateTime DateTime { get; set; }
        public int TypeId { get; set; }
        public NotificationKind ChangeKind { get; set; }
        public string NotificationName { get; set; }
        public string Message { get; set; }
    }
}
