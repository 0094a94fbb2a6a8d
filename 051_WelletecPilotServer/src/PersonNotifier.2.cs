/*
 * Delivers notifications to the connected callbacks of one person in one database, or stores them
 * in the database when none are connected. Every send, load and save is handed to the shared
 * notifier queue under the person id, so it runs on the queue thread in queued order. The first
 * callback to register queues a step that reads stored notifications, deletes them and queues each
 * for sending. Losing the last callback pulls the person's pending queue items and saves their
 * notifications back.
 */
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
        private readonly IDatabase _database;
        /// <summary>
        /// An empty set means the person is offline, which decides in NotifyAsync between sending
        /// and saving.
        /// </summary>
        private readonly ConcurrentHashSet<IServerCallback> _callbacks = new ConcurrentHashSet<IServerCallback>();

        public PersonNotifier(int personId, IDatabaseProvider databaseProvider, IDatabaseLogicFactory databaseLogicFactory, INotifierQueue queue, string databaseName)
        {
            _personId = personId;
            _databaseLogicFactory = databaseLogicFactory;
            _queue = queue;
            _database = databaseProvider.GetDatabase(databaseName);
        }

        public Task RegisterCallbackAsync(IServerCallback callback)
        {
            var isFirst = !_callbacks.Any();
            _callbacks.TryAdd(callback);
            if (isFirst)
            {
                // подписчик только подключился, мы __должны__ дождаться ничего не нотифаин в очередь чтобы отправить
                // сохраненные в БД нотификации так как по контракту, первая нотификация должна быть переслана получателю
                // до всех остальных.

                var callbacksSnapshot = _callbacks.ToArray();
                var logic = GetDatabaseLogic();
                // Stored notifications go only to the callbacks present at this point. The action
                // blocks the queue thread until reading, deleting and re-queuing finish.
                _queue.Enqueue(_personId, null, () => SendNotificationAsync(logic, callbacksSnapshot).GetAwaiter().GetResult());
            }
            return Task.CompletedTask;
        }
        private async Task SendNotificationAsync(IDatabaseLogic logic, IServerCallback[] callbacksSnapshot)
        {
            var notifications = await logic.GetNotificationsAsync(_personId);
            // Stored rows are deleted before they are queued for sending, so a queued item saved
            // back by a disconnect is not deleted with them.
            if (notifications.Any())
            {
                await logic.DeleteNotificationsAsync(_personId);
            }
            foreach (var notification in notifications)
            {
                EnqueueNotification(notification, callbacksSnapshot);
            }
        }

        public async Task UnregisterCallbackAsync(IServerCallback callback)
        {
            // Saving runs only when this call removed the callback and left the set empty, so a
            // repeated unregister does nothing.
            if (_callbacks.TryRemove(callback))
            {
                if (!_callbacks.Any())
                {
                    await SaveUnsentNotificationsAsync();
                }
            }
        }

        public async Task UnregisterAllAsync()
        {
            _callbacks.Clear();
            await SaveUnsentNotificationsAsync();
        }

        public Task NotifyAsync(DNotificationChangeset notification)
        {
            if (_callbacks.Any())
            {
                // The live set is passed here, while RegisterCallbackAsync passes an array
                // snapshot.
                EnqueueNotification(notification, _callbacks);
            }
            else
            {
                // The null notification keeps this item out of what Unregister returns. Its action
                // writes the notification to the database on the queue thread.
                _queue.Enqueue(_personId, null, () => GetDatabaseLogic().SaveNotificationAsync(_personId, notification).GetAwaiter().GetResult());
            }
            return Task.CompletedTask;
        }

        private void EnqueueNotification(DNotificationChangeset notification, System.Collections.Generic.IEnumerable<IServerCallback> callbacks)
        {
            // The lambda discards the Task returned by SendNotificationAsync, so the queue does
            // not wait for any unregistering it triggers.
            _queue.Enqueue(_personId, notification, () => SendNotificationAsync(notification, callbacks));
        }

        private async Task SendNotificationAsync(DNotificationChangeset notification, System.Collections.Generic.IEnumerable<IServerCallback> callbacks)
        {
            foreach (var callback in callbacks)
            {
                try
                {
                    callback.NotifyDNotificationChangeset(notification);
                }
                catch (ClosedCallbackException)
                {
                    // A closed callback is removed; if it was the last one, pending items for the
                    // person are saved to the database.
                    await UnregisterCallbackAsync(callback);
                }
            }
        }

        private async Task SaveUnsentNotificationsAsync()
        {
            try
            {
                var logic = GetDatabaseLogic();
                // Unregister takes the items out of the queue, so they are no longer sent. A
                // PilotServerException stops the loop and is ignored.
                var notifications = _queue.Unregister(_personId);
                foreach (var notification in notifications)
                {
                    await logic.SaveNotificationAsync(_personId, notification);
                }
            }
            catch (PilotServerException)
            {
                // ignore
            }
        }

        private IDatabaseLogic GetDatabaseLogic()
        {
            return _databaseLogicFactory.Create(_database);
        }
    }
}
