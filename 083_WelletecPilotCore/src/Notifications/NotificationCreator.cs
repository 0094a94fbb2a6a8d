using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core.Notifications.Analyzers;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Core.Notifications
{
    /// <summary>
    /// Builds the notifications of a changeset for the person the backend acts for. The object
    /// change analyzer runs behind SecurityObjectAnalyzer, so a subscriber is told only about
    /// objects they may view.
    /// </summary>
    public abstract class NotificationCreator
    {
        protected readonly IModifierBackend _backend;

        protected NotificationCreator(IModifierBackend backend)
        {
            _backend = backend ?? throw new ArgumentNullException(nameof(backend));
        }

        /// <summary>
        /// Notifications per subscriber (person id). Subscribers with nothing to be told are not in
        /// the result.
        /// </summary>
        public async Task<Dictionary<int, List<DNotification>>> ProcessChangesAsync(IEnumerable<INChange> changes, long changesetId)
        {
            var changesList = changes as IList<INChange> ?? changes.ToList();
            var notificationManager = InitializeNotificationManager(changesList, _backend.GetObjectSecurity());

            var result = new Dictionary<int, List<DNotification>>();
            foreach (var change in changesList)
            {
                foreach (var (userId, notification) in await notificationManager.ProcessChangeAsync(change, changesetId))
                {
                    if (!result.TryGetValue(userId, out var notifications))
                    {
                        notifications = new List<DNotification>();
                        result.Add(userId, notifications);
                    }
                    notifications.Add(notification);
                }
            }

            return result;
        }

        /// <summary>
        /// The manager stamps every notification with the current person and the current UTC time.
        /// The changes are those the manager is about to process; the analyzers take one change at
        /// a time, so they need nothing else from the list.
        /// </summary>
        protected NotificationManager InitializeNotificationManager(IList<INChange> changes, IObjectSecurity objectSecurity)
        {
            var person = _backend.CurrentPerson();
            var notificationManager = new NotificationManager(person.Id, DateTime.UtcNow);
            var analyzer = new ObjectChangeAnalyzer(_backend, person.Id);
            notificationManager.AddHandler(new SecurityObjectAnalyzer(analyzer, _backend.GetPeople(), objectSecurity));
            return notificationManager;
        }
    }
}
