/*
 * Sends person notifications to the database's Redis notifier, when the database has a Redis
 * processor, and then to the local person notifier registry. Registering, unregistering and
 * disposal go only to the registry. Init must be called before use because both fields start null.
 */
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Server
{
    class PersonNotificationDispatcher : IPersonNotifierRegistry, IPersonNotifier
    {
        private IDatabaseProvider _databaseProvider;
        private IPersonNotifierRegistry _personNotifierRegistry;

        public void Init(IPersonNotifierRegistry personNotifierRegistry, IDatabaseProvider databaseProvider)
        {
            _databaseProvider = databaseProvider;
            _personNotifierRegistry = personNotifierRegistry;
        }

        public async Task NotifyAsync(string databaseName, int personId, DNotificationChangeset changeset)
        {
            var database = _databaseProvider.GetDatabase(databaseName);
            if (database.RedisProcessor != null)
            {
                // Awaited before the local call, so local delivery waits for Redis and is skipped
                // if the Redis call throws.
                await ((IPersonNotifier)database.RedisProcessor.Notifier).NotifyAsync(databaseName, personId, changeset);
            }

            await _personNotifierRegistry.NotifyAsync(databaseName, personId, changeset);
        }

        /// <summary>
        /// Disposes only the registry passed to Init; the Redis notifier is not disposed here.
        /// </summary>
        public ValueTask DisposeAsync()
        {
            return _personNotifierRegistry.DisposeAsync();
        }

        public async Task RegisterCallbackAsync(string databaseName, int personId, IServerCallback callback)
        {
            await _personNotifierRegistry.RegisterCallbackAsync(databaseName, personId, callback);
        }

        public async Task UnregisterCallbackAsync(string databaseName, int personId, IServerCallback callback)
        {
            await _personNotifierRegistry.UnregisterCallbackAsync(databaseName, personId, callback);
        }

        public async Task UnregisterPersonAsync(string databaseName, int personId)
        {
            await _personNotifierRegistry.UnregisterPersonAsync(databaseName, personId);
        }
    }
}
