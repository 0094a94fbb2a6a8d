/*
 * Keeps the server's object and message search indexes in step with stored data. CreateAndUpdate
 * builds or opens both indexes through the base class. It then starts two catch-up processors: one
 * tracks a changeset id for objects and the other a UTC tick count for messages. Each starts from
 * a marker file in its index folder, and every index commit rewrites that file. Later progress
 * comes through UpdateUpToChangesetAsync, which the changeset-processed callback calls, and
 * through UpdateMessagesUpToDateAsync. Full reindexing runs through ReindexAsync, which guards and
 * updates the database state, and progress is reported as metrics events and percentage
 * notifications.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.RedisConnector.Dto;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.Search;
using Welletec.Pilot.DataClasses;
using log4net;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Search;

namespace Welletec.Pilot.Server
{
    public class ServerSearchIndexUpdater : SearchIndexUpdater, IServerSearchIndexUpdater, IRedisCallbackListener
    {
        /// <summary>
        /// Marker file names, kept inside the object and message index folders, that hold the last
        /// changeset id and the last message tick count already indexed.
        /// </summary>
        public const string CHANGESET_ID_FILE_NAME = "changeset_id";
        public const string MESSAGE_ID_FILE_NAME = "message_id";

        private readonly IDatabaseStateProvider _databaseStateProvider;
        private readonly string _databaseName;

        private readonly ICachingLayer _cachingLayer;
        private readonly IMessageStorageReader _messageStorage;
        private readonly IDatabaseListener _databaseListener;
        private readonly IMetricsEventsInvoker _metricsEventsInvoker;
        /// <summary>
        /// The last percentage set by the base class. _lastNotifiedPercents holds the truncated
        /// value last sent to the database listener and is used to throttle notifications.
        /// </summary>
        private double _indexingPercentsComplete;
        private ushort _lastNotifiedPercents;
        private IObjectSearchIndex _searchIndex;
        private IMessageSearchIndex _messageSearchIndex;
        /// <summary>
        /// Null until CreateAndUpdate runs; the update methods and UpdateMetrics check for that.
        /// </summary>
        private CatchUpProcessor _objectsProcessor;
        private CatchUpProcessor _messagesProcessor;
        /// <summary>
        /// Reported with every metrics event while a full reindex of objects or of messages is
        /// running.
        /// </summary>
        private bool _isFullObjectsReindexingInProgress;
        private bool _isFullMessagesReindexingInProgress;

        /// <summary>
        /// The base class receives a loader that fetches a single message by id from message
        /// storage.
        /// </summary>
        public ServerSearchIndexUpdater(IDatabaseStateProvider databaseStateProvider, string databaseName, ICachingLayer cachingLayer, IMessageStorageReader messageStorage, IDatabaseListener databaseListener, IIndexFactory indexFactory, IMetricsEventsInvoker metricsEventsInvoker) : base(indexFactory, async (id) => await messageStorage.LoadMessageAsync(id))
        {
            _databaseListener = databaseListener;
            _metricsEventsInvoker = metricsEventsInvoker;
            _databaseStateProvider = databaseStateProvider;
            _databaseName = databaseName;
            _cachingLayer = cachingLayer;
            _messageStorage = messageStorage;
            _lastNotifiedPercents = 0;
        }

        protected override IInheritableAccessLookup CreateAccessLookup()
        {
            return new CachingLayerAccessLookup(_cachingLayer);
        }

        public void ReindexObjects()
        {
            // Uses the index assigned by CreateAndUpdate; if this runs earlier, that index is null
            // and ReindexCoreAsync skips the objects step.
            EnqueueReindex(new ReindexParameters()
            {
                NeedReindexObjects = true,
                ObjectSearchIndex = _searchIndex
            });
        }

        /// <inheritdoc />
        public async Task UpdateUpToChangesetAsync(long newChangesetId)
        {
            // Calls arriving before CreateAndUpdate has created the processor are dropped.
            if (_objectsProcessor != null)
            {
                await _objectsProcessor.ProcessAsync(newChangesetId);
            }
        }

        /// <inheritdoc />
        public async Task UpdateMessagesUpToDateAsync(DateTime newServerDate)
        {
            if (_messagesProcessor != null)
            {
                // Message positions are DateTime ticks, matching the tick value CreateAndUpdate
                // starts the processor with.
                await _messagesProcessor.ProcessAsync(newServerDate.Ticks);
            }
        }

        public override (IObjectSearchIndex, bool, IMessageSearchIndex, bool) CreateAndUpdate(string indexFolder, string messageIndexFoleder, ISearchTypesCache typesCache, bool forceReindex = false, bool fixIndex = false)
        {
            // Both targets are read before the base class builds the indexes, so anything written
            // during a fresh build has a later id or time than the saved marker and is picked up
            // by a later catch-up.
            var lastChangesetId = _cachingLayer.RawReader.GetLastChangesetIdAsync().Result;
            var now = DateTime.UtcNow.Ticks;

            (_searchIndex, var hasNeverBeenIndexed, _messageSearchIndex, var hasMessageIndexBeenNeverIndexed) = base.CreateAndUpdate(indexFolder, messageIndexFoleder, typesCache, forceReindex, fixIndex);

            // A freshly built index already covers everything up to the captured changeset, so its
            // marker starts there.
            if (hasNeverBeenIndexed)
            {
                WriteData(_searchIndex.IndexFolder, CHANGESET_ID_FILE_NAME, lastChangesetId);
            }

            // For an existing index this is the position reached before the last shutdown, and the
            // processor catches up from it to lastChangesetId.
            var savedChangesetId = ReadData(_searchIndex.IndexFolder, CHANGESET_ID_FILE_NAME);

            _objectsProcessor = new CatchUpProcessor(savedChangesetId, CatchUpObjectsAsync, UpdateMetrics);

            // Each commit rewrites the marker with the processor's progress, so a restart resumes
            // from the last committed position.
            _searchIndex.OnCommit += (o, e) => WriteData(_searchIndex.IndexFolder, CHANGESET_ID_FILE_NAME, _objectsProcessor.ProcessedUpTo);
            // The returned task is not awaited, so catch-up runs in the background while this
            // method goes on to the message index.
            _objectsProcessor.ProcessAsync(lastChangesetId);

            if (hasMessageIndexBeenNeverIndexed)
            {
                WriteData(_messageSearchIndex.IndexFolder, MESSAGE_ID_FILE_NAME, now);
            }

            var savedMessageId = ReadData(_messageSearchIndex.IndexFolder, MESSAGE_ID_FILE_NAME);
            _messagesProcessor = new CatchUpProcessor(savedMessageId, CatchUpMessagesAsync, UpdateMetrics);

            _messageSearchIndex.OnCommit += (o, e) => WriteData(_messageSearchIndex.IndexFolder, MESSAGE_ID_FILE_NAME, _messagesProcessor.ProcessedUpTo);
            _messagesProcessor.ProcessAsync(now);

            return (_searchIndex, hasNeverBeenIndexed, _messageSearchIndex, hasMessageIndexBeenNeverIndexed);
        }

        private async Task CatchUpObjectsAsync(long fromExclusive, long toInclusive)
        {
            // The lower bound is exclusive: catching up from 10 to 13 loads changesets 11, 12 and
            // 13.
            var changesets = await _cachingLayer.GetChangesetsAsync(fromExclusive + 1, toInclusive);

            // Collecting ids in a set means an object changed in several changesets of the range
            // is reindexed only once.
            var updatedObjects = new HashSet<Guid>();
            foreach (var change in changesets)
            {
                updatedObjects.UnionWith(change.Changed);
            }

            await ParallelObjectIndexUpdater.UpdateAsync(updatedObjects, _cachingLayer, _searchIndex);
        }

        private async Task CatchUpMessagesAsync(long fromExclusive, long toInclusive)
        {
            // Tick positions are turned back into UTC dates for the storage query, with
            // int.MaxValue as the last argument.
            var messages = await _messageStorage.GetTextMessagesAsync(new DateTime(fromExclusive, DateTimeKind.Utc), new DateTime(toInclusive, DateTimeKind.Utc), int.MaxValue);

            foreach (var message in messages)
            {
                // Messages are updated one at a time, each awaited before the next.
                await _messageSearchIndex.UpdateAsync(message);
            }
        }

        protected override double IndexingPercentComplete
        {
            get => _indexingPercentsComplete;
            set
            {
                // Notifies only when progress has risen by more than one point since the last
                // notification, or when it reaches 0 or 100. For example, after 5 was notified,
                // 5.8 is stored silently while 6.3 notifies. A drop is never sent unless it lands
                // on 0.
                if (IsDifferEnough(value, _lastNotifiedPercents, 1) || IsZero(value) || Is100(value))
                {
                    // The cast truncates, so 6.3 is recorded and sent as 6.
                    _lastNotifiedPercents = (ushort)value;
                    _databaseListener?.NotifyIndexingStateChanged(_databaseName, _lastNotifiedPercents);
                }
                _indexingPercentsComplete = value;
            }
        }

        protected override Task<List<DMessage>> GetRelatedMessagesAsync(INMessage message)
        {
            return _messageStorage.GetRelatedMessagesAsync(message.Id);
        }

        protected override async Task ReindexAsync(IReindexParameters parameters)
        {
            try
            {
                var dbState = _databaseStateProvider.GetDatabaseState(_databaseName).Value;
                // A second request arriving while indexing runs returns here and leaves the state
                // as it is.
                if (dbState == DatabaseState.Indexing)
                {
                    Logger.Info($"Database [{_databaseName}] is already indexing");
                    return;
                }

                // Set before any work, so a later request meets the Indexing check above.
                _databaseStateProvider.SetDatabaseState(_databaseName, DatabaseState.Indexing, false, null);

                if (parameters.NeedReindexObjects || parameters.NeedReindexMessages)
                {
                    await ReindexCoreAsync(parameters);
                }

                Logger.Info($"Indexing {_databaseName} is completed");
                _databaseStateProvider.MoveThroughStateMachine(_databaseName);
            }
            catch (OperationCanceledException)
            {
                Logger.Info($"Indexing [{_databaseName}] cancelled.");
            }
            catch (Exception e)
            {
                // Failures in the state handling itself mark the database Error without a message,
                // whereas ReindexCoreAsync stores the exception message.
                _databaseStateProvider.SetDatabaseState(_databaseName, DatabaseState.Error, true, null);
                Logger.Error($"Database [{_databaseName}] indexing error", e);
            }
        }

        private async Task ReindexCoreAsync(IReindexParameters reindexParameters)
        {
            try
            {
                var dbState = _databaseStateProvider.GetDatabaseState(_databaseName);
                // Offline and Error databases are not reindexed; the method logs and returns
                // without changing the state.
                if (dbState.Value == DatabaseState.Offline || dbState.Value == DatabaseState.Error)
                {
                    Logger.Warn($"Unable to reindex [{_databaseName}] in {dbState} state");
                    return;
                }

                // Each part needs both its flag and a non-null index. Objects are rebuilt before
                // messages.
                if (reindexParameters.NeedReindexObjects && reindexParameters.ObjectSearchIndex != null)
                {
                    await ReindexObjectsAsync(reindexParameters.ObjectSearchIndex, Logger);
                }

                if (reindexParameters.NeedReindexMessages && reindexParameters.MessageSearchIndex != null)
                {
                    await ReindexMessagesAsync(reindexParameters.MessageSearchIndex, Logger);
                }
            }
            catch (OperationCanceledException)
            {
                Logger.Info($"Indexing [{_databaseName}] cancelled.");
            }
            catch (Exception e)
            {
                // The exception is caught here, so ReindexAsync goes on to its completion log and
                // state transition after this sets Error.
                _databaseStateProvider.SetDatabaseState(_databaseName, DatabaseState.Error, true, e.Message);
                Logger.Error($"Database [{_databaseName}] indexing error", e);
            }
        }

        private async Task ReindexObjectsAsync(IObjectSearchIndex searchIndex, ILog logger)
        {
            logger.Info($"Reindexing objects [{_databaseName}]");
            // Set before the work and cleared in finally, so metrics show the reindex as running
            // for exactly as long as UpdateIndexesAsync is awaited, including when it fails.
            UpdateMetrics(() => _isFullObjectsReindexingInProgress = true);
            try
            {
                await UpdateIndexesAsync(searchIndex);
                logger.Info($"Indexing [{_databaseName}] completed. Index version: {20260906}");
            }
            finally
            {
                UpdateMetrics(() => _isFullObjectsReindexingInProgress = false);
            }
        }

        private async Task ReindexMessagesAsync(IMessageSearchIndex searchIndex, ILog logger)
        {
            logger.Info($"Reindexing messages for [{_databaseName}]");
            UpdateMetrics(() => _isFullMessagesReindexingInProgress = true);

            try
            {
                await UpdateIndexesAsync(searchIndex);
                logger.Info($"Indexing messages for [{_databaseName}] completed. Index version: {20250516}");
            }
            finally
            {
                UpdateMetrics(() => _isFullMessagesReindexingInProgress = false);
            }
        }

        /// <summary>
        /// Applies the flag change first, so the event raised next carries the new values.
        /// </summary>
        private void UpdateMetrics(Action action)
        {
            action();
            UpdateMetrics();
        }

        private void UpdateMetrics()
        {
            // Processor positions are reported as 0 while the processors do not yet exist.
            _metricsEventsInvoker.RaiseSearchIndexChanged(
                _isFullObjectsReindexingInProgress,
                _isFullMessagesReindexingInProgress,
                _objectsProcessor?.TargetUpTo ?? 0,
                _objectsProcessor?.ProcessedUpTo ?? 0,
                _messagesProcessor?.TargetUpTo ?? 0,
                _messagesProcessor?.ProcessedUpTo ?? 0);
        }

        private bool IsZero(double num)
        {
            // Values within 0.00001 of zero, such as 0.000004, count as zero.
            double epsilon = 0.00001;
            return Math.Abs(num - 0) < epsilon;
        }

        private bool Is100(double num)
        {
            double epsilon = 0.00001;
            // Values within 0.00001 of 100, such as 99.999995, count as 100.
            return Math.Abs(num - 100) < epsilon;
        }

        private bool IsDifferEnough(double a, double b, double enoughDistinction)
        {
            // Subtracting Double.Epsilon from 1 still gives 1, so the rise must be strictly
            // greater than one point. A negative difference never qualifies.
            return (a - b) > enoughDistinction - Double.Epsilon;
        }

        protected override Task<long> GetObjectsCountAsync()
        {
            return _cachingLayer.RawReader.GetObjectsCountAsync();
        }

        protected override Task<long> GetMessagesCountAsync()
        {
            return _messageStorage.GetAllMessagesCountAsync();
        }

        protected override async Task<IReadOnlyList<Guid>> GetAllObjectIdsAsync()
        {
            return await _cachingLayer.RawReader.LoadAllObjectIdsAsync();
        }

        protected override async Task<IReadOnlyList<INObject>> LoadObjectsAsync(IReadOnlyList<Guid> ids)
        {
            return await _cachingLayer.RawReader.LoadObjectsAsync(ids);
        }

        protected override Task<IReadOnlyList<DMessage>> LoadAllTextMessagesAsync(long limit, long offset)
        {
            // CancellationToken.None is passed, so a paged load cannot be cancelled from here.
            return _messageStorage.LoadAllTextMessagesAsync(limit, offset, CancellationToken.None);
        }

        // IRedisCallbackListener
        Task IRedisCallbackListener.OnChangesetProcessedAsync(DChangeset notification) => UpdateUpToChangesetAsync(notification.Id);

        /// <summary>
        /// The remaining listener callbacks ignore their data. Only changeset notifications, routed
        /// above to UpdateUpToChangesetAsync, move the index forward.
        /// </summary>
        void IRedisCallbackListener.OnMetadataChanged(DMetadataChangeset data) { }

        Task IRedisCallbackListener.OnOrgUnitsChangedAsync(OrganisationUnitChangeset data) => Task.CompletedTask;

        Task IRedisCallbackListener.OnPeopleChangedAsync(PersonChangeset data) => Task.CompletedTask;

        void IRedisCallbackListener.OnNotification(RedisNotificationData data) { }

        void IRedisCallbackListener.OnCustomNotification(RedisCustomNotificationData data) { }

        void IRedisCallbackListener.OnRuleMatched(RedisRuleData data) { }
        public void OnSettingsChangeNotification(RedisSettingChangeNotificationData data) { }
        /// <summary>
        /// Explicit implementation that exposes the base class's SearchesHost through
        /// ISearchIndexUpdater.
        /// </summary>
        ISearchesHost ISearchIndexUpdater.SearchesHost => base.SearchesHost;
}
}
