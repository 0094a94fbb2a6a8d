/*
 * Delivers notifications for one person in one database to that person's connected callbacks. All
 * of its work goes through the shared notifier queue under the person's id, so it runs in order on
 * the queue thread. While at least one callback is registered, each notification is queued for
 * sending; when there is none, a queued action stores the notification in the database instead.
 * Registering the first callback queues a job that reads the stored notifications back, deletes
 * them and queues them for sending. Removing the last callback takes the not-yet-run notifications
 * out of the queue and stores them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.Server
{
    internal class PersonNotifier
    {
        private readonly int _personId;
        private readonly IDatabaseLogicFactory _databaseLogicFactory;
        private readonly INotifierQueue _queue;
        /// <summary>
        /// The connected callbacks; whether this set is empty decides if a notification is sent or
        /// stored.
        /// </summary>
        private readonly ConcurrentHashSet<IServerCallback> _callbacks = new ConcurrentHashSet<IServerCallback>();
        private readonly IDatabase _database;

        public PersonNotifier(int personId, IDatabaseProvider databaseProvider, IDatabaseLogicFactory databaseLogicFactory, INotifierQueue queue, string databaseName)
        {
            _personId = personId;
            _databaseLogicFactory = databaseLogicFactory;
            _queue = queue;
            // The database is resolved once here, and a new logic object is built from it each
            // time one is needed.
            _database = databaseProvider.GetDatabase(databaseName);
        }

        public Task RegisterCallbackAsync(IServerCallback callback)
        {
            var firstCallback = !_callbacks.Any();
            _callbacks.TryAdd(callback);
            if (firstCallback)
            {
                // The stored notifications are resent to a copy of the callbacks present at this
                // moment.
                var callbacksSnapshot = _callbacks.ToArray();
                var logic = GetDatabaseLogic();
                // The job blocks the queue thread until the stored notifications have been read,
                // deleted and requeued.
                _queue.Enqueue(_personId, null, () => SendSavedNotificationsAsync(logic, callbacksSnapshot).GetAwaiter().GetResult());
            }

            return Task.CompletedTask;
        }

        public async Task UnregisterCallbackAsync(IServerCallback callback)
        {
            if (_callbacks.TryRemove(callback) && !_callbacks.Any())
            {
                await SaveUnsentNotificationsAsync();
            }
        }

        public async Task UnregisterAllAsync()
        {
            // Clearing the callbacks first means later NotifyAsync calls take the store path.
            _callbacks.Clear();
            await SaveUnsentNotificationsAsync();
        }

        public Task NotifyAsync(DNotificationChangeset notification)
        {
            if (_callbacks.Any())
            {
                // The live set is passed, so the send reaches whichever callbacks are registered
                // when the item actually runs.
                EnqueueNotification(notification, _callbacks);
            }
            // Отложенное сохранение только для тех, у кого нет активных подключений
            else
            {
                // This item carries a null notification, so Unregister never returns it for
                // saving.
                _queue.Enqueue(_personId, null, () =>
                {
                    var logic = GetDatabaseLogic();
                    logic.SaveNotificationAsync(_personId, notification).GetAwaiter().GetResult();
                });
            }

            return Task.CompletedTask;
        }

        private void EnqueueNotification(DNotificationChangeset notification, IEnumerable<IServerCallback> callbacks)
        {
            _queue.Enqueue(_personId, notification, () => SendNotificationAsync(notification, callbacks));
        }

        private async Task SendNotificationAsync(DNotificationChangeset notification, IEnumerable<IServerCallback> callbacks)
        {
            foreach (var callback in callbacks)
            {
                try
                {
                    callback.NotifyDNotificationChangeset(notification);
                }
                catch (ClosedCallbackException)
                {
                    // A closed callback is removed; if it was the last one, this person's unsent
                    // notifications are saved.
                    await UnregisterCallbackAsync(callback);
                }
            }
        }
        
        private async Task SendSavedNotificationsAsync(IDatabaseLogic logic, IEnumerable<IServerCallback> callbacks)
        {
            var notifications = await logic.GetNotificationsAsync(_personId);
            // The stored rows are deleted before the resends are queued, so a queued item saved
            // back by a disconnect is not deleted with them.
            if (notifications.Any())
            {
                await logic.DeleteNotificationsAsync(_personId);
            }

            foreach (var notification in notifications)
            {
                // Resends go to the back of this person's queue.
                EnqueueNotification(notification, callbacks);
            }
        }

        private async Task SaveUnsentNotificationsAsync()
        {
            try
            {
                var logic = GetDatabaseLogic();
                var unsentNotifications = _queue.Unregister(_personId);
                foreach (var notification in unsentNotifications)
                {
                    await logic.SaveNotificationAsync(_personId, notification);
                }
            }
            catch (PilotServerException)
            {
                // skip our exception: database not found or insufficient rights - items not saved 
            }
        }

        private IDatabaseLogic GetDatabaseLogic()
        {
            return _databaseLogicFactory.Create(_database);
        }
    }
}
