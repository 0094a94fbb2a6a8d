/*
 * Turns the automation notifications collected by a notifier into DNotification records grouped by
 * person, all tagged with the given changeset id. Each notification's object type is looked up in
 * the backend's types to build its title and type id.
 */
using Welletec.Pilot.Core.Notifications;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server.Notifications
{
    /// <summary>
    /// Класс для создания уведомления автоматизацией.
    /// </summary>
    class ServerNotificationCreator : NotificationCreator
    {
        public ServerNotificationCreator(IModifierBackend backend) : base (backend)
        {
        }

        /// <summary>
        /// Создаёт уведомления для автоматизированных задач
        /// </summary>
        public Dictionary<int, List<DNotification>> ProcessAutomationNotifications(IAutomationNotifierExt notifier, long changesetId)
        {
            var types = _backend.GetTypes();

            var result = new Dictionary<int, List<DNotification>>();

            // Every person who has notifications gets a key, even if all their entries are skipped
            // below and the list stays empty.
            foreach (var groupedByPersonId in notifier.GetNotifications().GroupBy(x=>x.PersonId))
            {
                var notifications = new List<DNotification>();
                foreach (var x in groupedByPersonId)
                {
                    // Notifications whose object type is not among the backend's types are dropped
                    // without error.
                    if (!types.TryGetValue(x.Obj.TypeId, out var type))
                    {
                        continue;
                    }

                    // Each record gets a fresh id and the current UTC time at creation, so records
                    // from one call can differ slightly in time.
                    var dNotification = new DNotification
                    {
                        Id = Guid.NewGuid(),
                        DateTime = DateTime.UtcNow,
                        ObjectId = x.Obj.Id,
                        Title = x.Obj.GetTitle(type),
                        ChangesetId = changesetId,
                        TypeId = type.Id,
                        ChangeKind = NotificationChangeKind.Automation,
                        SourceKind = NotificationSourceKind.Object,
                        Message = x.Message,
                        NotificationName = x.NotificationName
                    };

                    notifications.Add(dNotification);
                }

                result[groupedByPersonId.Key] = notifications;
            }

            return result;
        }
    }
}
