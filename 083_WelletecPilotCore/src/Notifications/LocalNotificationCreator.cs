/*
 * Turns a batch of changes into notifications by building a notification manager over the whole
 * batch and the backend's object security. Each change is then processed on its own with changeset
 * Id 0, and the results are joined into one list.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Core.Notifications
{
    public class LocalNotificationCreator : NotificationCreator
    {
        public LocalNotificationCreator(IModifierBackend backend)
            : base(backend)
        {
        }

        public List<INNotification> GetNotifications(IEnumerable<INChange> changes)
        {
            // The changes are enumerated twice, once by the manager setup and once by SelectMany,
            // so they are materialized first.
            var changesList = changes as IList<INChange> ?? changes.ToList();
            var notificationManager = InitializeNotificationManager(changesList, _backend.GetObjectSecurity());
            // SelectMany is lazy; the list constructor below runs ProcessSimpleChange for every
            // change.
            var notifications = changesList.SelectMany(change => notificationManager.ProcessSimpleChange(change, 0));
            return new List<INNotification>(from ch in notifications select ch);
        }
    }
}
