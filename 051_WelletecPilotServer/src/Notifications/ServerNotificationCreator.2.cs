/*
 * Turns collected automation notifications into DNotification records grouped by person. Each item
 * becomes one record, titled from its object and type, tagged with the given changeset and marked
 * as coming from automation.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core.Notifications;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ServerExtensions.SDK;

namespace Welletec.Pilot.Server.Notifications
{
    internal class ServerNotificationCreator : NotificationCreator
    {
        public ServerNotificationCreator(IModifierBackend backend)
            :base(backend)
        {
        }
        
        public Dictionary<int, List<DNotification>> ProcessAutomationNotifications(IAutomationNotifierExt notifier, long changesetId)
        {
            // The type table is fetched once and used for every item.
            var types = _backend.GetTypes();
            var result = new Dictionary<int, List<DNotification>>();

            var groups = notifier.GetNotifications().GroupBy(x => x.PersonId);
            foreach (var notificationGroup in groups)
            {
                var notifications = new List<DNotification>();

                foreach (var item in notificationGroup)
                {
                    // Items whose object type is missing from the backend's type table are
                    // skipped; a person whose items are all skipped still gets an entry with an
                    // empty list.
                    if (!types.TryGetValue(item.Obj.TypeId, out INType objType))
                        continue;
                    var notification = new DNotification
                    {
                        Id = System.Guid.NewGuid(),
                        DateTime = System.DateTime.UtcNow,
                        ObjectId = item.Obj.Id,
                        Title = item.Obj.GetTitle(objType),
                        ChangesetId = changesetId,
                        TypeId = objType.Id,
                        ChangeKind = NotificationChangeKind.Comment | NotificationChangeKind.Edited,
                        SourceKind = NotificationSourceKind.Automation,
                        Message = item.Message,
                        NotificationName = item.NotificationName
                    };
                    notifications.Add(notification);
                }

                // Each person id appears only once because of the grouping, so this assignment
                // never overwrites an earlier list.
                result[notificationGroup.Key] = notifications;
            }

            return result;
        }
    }
}
