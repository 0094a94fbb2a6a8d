/*
 * Applies changesets taken from the shared Redis queue and publishes each outcome back through
 * Redis. InitAsync subscribes to creation, lock-expiry and completion notifications and then
 * drains any waiting work; each of these notifications triggers a fetch of the next changeset. A
 * changeset stamped with a different server version is answered with an error instead of being
 * applied. Every processed changeset yields a completion carrying this server's version, which
 * ChangeQueuePublisher compares against its own. Dispose ends both subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.RedisConnector.Dto;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Redis;
using Welletec.Pilot.Server.Rules;
using Welletec.Pilot.Transport;
using log4net;

namespace Welletec.Pilot.Server
{
    internal class RedisChangesetProcessor : ChangeProcessorBase, IRedisChangesetsListener, IRedisChangesetProcessingListener
    {
        private readonly ILog _log = LogManager.GetLogger(typeof(RedisChangesetProcessor));
        private readonly IRedisDatabaseManager _redisManager;
        private readonly System.Version _serverVersion;

        private IDisposable _redisChangesetsSubscription;
        private IDisposable _redisChangesetProcessingSubscription;

        public RedisChangesetProcessor(IDatabase database, IDatabaseLogicFactory databaseLogicFactory, IRedisNotifier redisNotifier, IRulesCollection rules, System.Version serverVersion, IDatabaseProvider databaseProvider, HashSet<EventKind> ignoreUserActionsLogging)
            : base (database, databaseLogicFactory, null, redisNotifier, rules, redisNotifier, ignoreUserActionsLogging)
        {
            _serverVersion = serverVersion;
            _redisManager = database.RedisManager;
        }

        public async Task InitAsync()
        {
            // Subscribing before the first fetch means a changeset announced during startup still
            // triggers processing.
            _redisChangesetsSubscription = _redisManager.Subscribe((IRedisChangesetsListener)this);
            _redisChangesetProcessingSubscription = _redisManager.Subscribe((IRedisChangesetProcessingListener)this);

            await ProcessChangesetAsync();
        }

        private async Task ProcessChangesetAsync()
        {
            // A null result means nothing is available, and the method waits for the next
            // notification.
            var serverChangeset = await _redisManager.GetChangesetForProcessingAsync();
            if (serverChangeset == null)
            {
                return;
            }

            // For example, a changeset queued by a 2.1 server that reaches a 2.0 processor gets an
            // error answer instead of being applied.
            if (serverChangeset.Data.ServerVersion.CompareTo(_serverVersion) != 0)
            {
                var taskCompleted =
                    new DatabaseAnswer<RedisDatabaseChangeResultData>(
                        ProtoExceptionInfo.Serialize(new PilotServerException("Incorrect changeset version")), serverChangeset.Data.ChangesetData.Identity)
                    {
                        // The result carries the changeset's version rather than this server's, so
                        // the publisher that queued it passes its own version check and receives
                        // the error.
                        Result = new RedisDatabaseChangeResultData {
                            ServerVersion = serverChangeset.Data.ServerVersion
                        }
                    };
                await _redisManager.NotifyChangesetProcessingCompletedAsync(taskCompleted);
                return;
            }

            await ProcessChangesetAsync(serverChangeset);
        }

        public async Task OnChangesetCreatedAsync()
        {
            await ProcessChangesetAsync();
        }

        public async Task OnChangesetsLockExpiredAsync()
        {
            await ProcessChangesetAsync();
        }

        public async Task OnChangesetProcessingCompletedAsync(DatabaseAnswer<RedisDatabaseChangeResultData> data)
        {
            // Any completion delivered here triggers another fetch, which keeps the queue
            // draining.
            await ProcessChangesetAsync();
        }

        private async Task ProcessChangesetAsync(Changeset changeset)
        {
            DatabaseAnswer<DatabaseChangeResult> result;
            try
            {
                // No journal is passed; the queued item's predicate is handed on unchanged.
                var resultData = await this.ChangeAsync(changeset.Data.ChangesetData, changeset.Data.IPAddress, null, changeset.ShouldWriteChangesPredicate);
                // For a null result no completion is published for this changeset; a cancellation
                // is announced instead and the next changeset is fetched.
                if (resultData == null)
                {
                    await _database.RedisManager.NotifyChangesetProcessingCanceledAsync();
                    await ProcessChangesetAsync();
                    return;
                }

                result = new DatabaseAnswer<DatabaseChangeResult>(resultData, changeset.Data.ChangesetData.Identity);
            }
            catch (Exception e)
            {
                // An exception becomes a serialized error answer keyed by the changeset's
                // identity, so the publisher still receives a reply.
                result = new DatabaseAnswer<DatabaseChangeResult>(ProtoExceptionInfo.Serialize(e), changeset.Data.ChangesetData.Identity);
            }

            // The answer is stamped with this server's version, which the publisher compares
            // against its own before accepting it.
            var redisDatabaseChangeResult = new DatabaseAnswer<RedisDatabaseChangeResultData>(result.Error, result.Identity)
            {
                Result = RedisDatabaseChangeResultData.ConvertFromModel(result.Result, _serverVersion)
            };

            await _database.RedisManager.NotifyChangesetProcessingCompletedAsync(redisDatabaseChangeResult);
        }

        public void Dispose()
        {
            _redisChangesetsSubscription?.Dispose();
            _redisChangesetProcessingSubscription?.Dispose();
        }
    }
}
