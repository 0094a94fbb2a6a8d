/*
 * Sends person notifications to a database's Redis notifier, when the database has one, and then
 * to a local notifier registry, which also handles callback registration and disposal. Init must
 * be called before any other member, because both fields start out null.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using System.Threading.Tasks;
using System;

namespace Welletec.Pilot.Server
{

    
    internal class PersonNotificationDispatcher : IPersonNotifierRegistry, IPersonNotifier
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
            var databaseInst = _databaseProvider.GetDatabase(databaseName);
            // Databases without a Redis processor get only the local registry's notification.
            if(databaseInst.RedisProcessor != null)
                await databaseInst.RedisProcessor.Notifier.NotifyAsync(databaseName, personId, changeset);

            // Runs after the Redis notification finishes, so an exception thrown there skips the
            // local notification.
            await _personNotifierRegistry.NotifyAsync(databaseName, personId, changeset);
        }

        public ValueTask DisposeAsync()
        {
            // Disposal is handed to the registry passed to Init.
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
