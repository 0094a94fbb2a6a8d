/*
 * Forwards changesets to a shared Redis queue instead of applying them locally, then reports each
 * outcome to the server callback and to metrics. ChangeAsync records the changeset under its
 * identity in _resultListeners and publishes it with this server's IP address and version, so that
 * a processor can apply it and announce completion. OnChangesetProcessingCompletedAsync matches
 * that completion to the pending entry, removes the entry and passes it to OnDatabaseChangeResult.
 * The subscription opened in the constructor stays active until Dispose is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.RedisConnector.Dto;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.ServerExtensions.SDK;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.Server
{
    public class ChangeQueuePublisher : IChangesetProcessor, IDatabaseChangeResultListener, IDisposable, IRedisChangesetProcessingListener
    {
        private readonly IDatabase _database;
        private readonly IServerCallback _callback;
        private readonly IMetricsEventsInvoker _metricsEvents;
        private readonly string _ipAddress;
        private readonly IDisposable _redisChangesetProcessingSubscription;
        private readonly System.Version _serverVersion;

        /// <summary>
        /// Pending changesets keyed by identity; an entry lives from ChangeAsync until its matching
        /// completion arrives, and every access locks the dictionary itself.
        /// </summary>
        private readonly Dictionary<Guid, Tuple<IDatabaseChangeResultListener, DChangesetData>> _resultListeners = new Dictionary<Guid, Tuple<IDatabaseChangeResultListener, DChangesetData>>();

        public ChangeQueuePublisher(IDatabase database, string ipAddress, IServerCallback callback, IMetricsEventsInvoker metricsEvents, System.Version serverVersion)
        {
            _callback = callback;
            _metricsEvents = metricsEvents;
            _ipAddress = ipAddress;
            _database = database;
            _serverVersion = serverVersion;
            // Completion notifications can arrive from this point on, even before any ChangeAsync
            // call; with nothing pending they are ignored.
            _redisChangesetProcessingSubscription = _database.RedisManager.Subscribe(this);
        }

        public async Task ChangeAsync(DChangesetData changesetData)
        {
            lock (_resultListeners)
            {
                // The entry is registered before publishing so that a fast completion cannot
                // arrive ahead of it; Dictionary.Add throws if the same identity is already
                // pending.
                _resultListeners.Add(changesetData.Identity, new Tuple<IDatabaseChangeResultListener, DChangesetData>(this, changesetData));
            }
            await _database.RedisManager.NotifyChangesetCreatedAsync(new RedisChangesetData(changesetData, _ipAddress, _serverVersion));
        }
        public Task<DatabaseChangeResult> ChangeAsync(DChangesetData changesetData, string address, IUserActionLogger journal, Func<bool> shouldWriteChangesPredicate = null)
        {
            // The overload with an address is refused; in this mode changes go only through the
            // queue.
            throw new NotSupportedException("Use ChangeAsync for cluster mode");
        }

        public void OnDatabaseChangeResult(DatabaseAnswer<DatabaseChangeResult> result, DChangesetData changeset)
        {
            // When called from OnChangesetProcessingCompletedAsync, result.Identity equals
            // changeset.Identity, because the entry was found by that key.
            if (result.Error != null)
            {
                _callback.NotifyChangeAsyncError(result.Identity, result.Error);
                _metricsEvents.RaiseOnChangeset(changeset.Identity, ChangesetStatus.Error,
                    ProtoExceptionInfo.Deserialize(result.Error));
            }
            else
            {
                _callback.NotifyChangeAsyncCompleted(((IProvideDto<DChangeset>)result.Result.Changeset).Dto);
                _metricsEvents.RaiseOnChangeset(result.Identity, ChangesetStatus.Succeed, null);
            }
        }

        public Task OnChangesetProcessingCompletedAsync(DatabaseAnswer<RedisDatabaseChangeResultData> data)
        {
            lock (_resultListeners)
            {
                // Skips the completion when nothing is pending, or when it is stamped with a
                // different server version, which means it belongs to a publisher of that version;
                // an answer whose Result is null skips the version check and goes on to the
                // identity lookup.
                if (!_resultListeners.Any() || (data.Result != null && _serverVersion.CompareTo(data.Result.ServerVersion) != 0))
                {
                    return Task.CompletedTask;
                }
            }
            // The conversion runs outside the lock; the lookup below locks again, so an entry
            // removed in the meantime is simply not found.
            var res = new DatabaseAnswer<DatabaseChangeResult>(data.Error, data.Identity) { Result = data.Result?.ConvertToModel() };
            Tuple<IDatabaseChangeResultListener, DChangesetData> entry;
            bool found;
            lock (_resultListeners)
            {
                found = _resultListeners.TryGetValue(res.Identity, out entry);
                if (found)
                {
                    // The entry is removed under the lock before the listener is invoked, so each
                    // changeset is reported at most once even if its completion is delivered
                    // twice.
                    _resultListeners.Remove(res.Identity);
                }
            }
            if (found)
            {
                // Item1 is always this publisher, because ChangeAsync is the only place that adds
                // entries.
                entry.Item1.OnDatabaseChangeResult(res, entry.Item2);
            }

            return Task.CompletedTask;
        }

        public void Dispose()
        {
            _redisChangesetProcessingSubscription.Dispose();
        }
    }
}
