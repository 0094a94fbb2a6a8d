/*
 * Keeps the object and message search indexes in step with the database by catching them up to the
 * latest changeset id and message sequence, and runs full reindexes on request. CreateAndUpdate
 * must run first: it builds both indexes through the base class, reads the marker file each index
 * keeps, and starts one CatchUpProcessor per index from that marker. Later changeset notifications
 * and sequence updates feed those processors, and each index's commit event writes its processor's
 * progress back to the marker file. Full reindexes move the database through the Indexing state.
 * Progress flags and processor positions go to the metrics invoker, and indexing percentages go to
 * the database listener.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.RedisConnector.Dto;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Core;
using log4net;
using DChangeset = Welletec.Pilot.DataClasses.DChangeset;

namespace Welletec.Pilot.Server
{
    public class ServerSearchIndexUpdater : SearchIndexUpdater, IServerSearchIndexUpdater
    {
        private readonly IDatabaseStateProvider _databaseStateProvider;
        private readonly string _databaseName;
        private readonly ICachingLayer _cachingLayer;
        private readonly IMessageStorageReader _messageStorage;
        private readonly IDatabaseListener _databaseListener;
        private readonly IMetricsEventsInvoker _metricsEventsInvoker;
        /// <summary>
        /// Last whole percentage sent to the database listener; the IndexingPercentComplete setter
        /// compares each new value against it.
        /// </summary>
        private ushort _lastNotifiedPercents;

        private IObjectSearchIndex _searchIndex;
        private IMessageSearchIndex _messageSearchIndex;

        /// <summary>
        /// Both processors stay null until CreateAndUpdate runs; the update methods and
        /// UpdateMetrics check for that.
        /// </summary>
        private CatchUpProcessor _objectsProcessor;
        private CatchUpProcessor _messagesProcessor;

        /// <summary>
        /// Marker file names inside an index folder, each holding the last changeset id or message
        /// sequence the index has reached; message_id is the older ticks-based marker, read only
        /// during migration.
        /// </summary>
        public const string CHANGESET_ID_FILE_NAME = "changeset_id";
        public const string MESSAGE_SEQUENCE_FILE_NAME = "message_sequence";
        public const string LEGACY_MESSAGE_ID_FILE_NAME = "message_id";

        /// <summary>
        /// Each flag is true only while a full reindex of that kind runs, and both are sent with
        /// every metrics event.
        /// </summary>
        private bool _isFullObjectsReindexingInProgress;
        private bool _isFullMessagesReindexingInProgress;
        private double _indexingPercentsComplete;

        /// <summary>
        /// The base class receives a loader that fetches single messages from message storage.
        /// </summary>
        public ServerSearchIndexUpdater(
            IDatabaseStateProvider databaseStateProvider,
            string databaseName,
            ICachingLayer cachingLayer,
            IMessageStorageReader messageStorage,
            IDatabaseListener databaseListener,
            IIndexFactory indexFactory,
            IMetricsEventsInvoker metricsEventsInvoker)
            : base(indexFactory, async id => await messageStorage.LoadMessageAsync(id))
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
            // Only the object index is requested; before CreateAndUpdate, _searchIndex is null and
            // ReindexCoreAsync skips the objects step.
            var parameters = new ReindexParameters
            {
                NeedReindexObjects = true,
                ObjectSearchIndex = _searchIndex
            };

            EnqueueReindex(parameters);
        }

        public async Task UpdateUpToChangesetAsync(long newChangesetId)
        {
            // Calls before CreateAndUpdate are ignored, since there is no processor yet to take
            // the target.
            if (_objectsProcessor != null)
                await _objectsProcessor.ProcessAsync(newChangesetId);
        }

        public async Task UpdateMessagesUpToSequenceAsync(long newSequence)
        {
            if (_messagesProcessor != null)
                await _messagesProcessor.ProcessAsync(newSequence);
        }

        public override (IObjectSearchIndex, bool mustRebuildObjectsIndex, IMessageSearchIndex, bool mustRebuildMessagesIndex)
            CreateAndUpdate(string indexFolder, string messageIndexFoleder, ISearchTypesCache typesCache,
                            bool forceReindex = false, bool fixIndex = false)
        {
            // Both high-water marks are read before the base call, so anything written while the
            // indexes are opened or rebuilt lies past them and is left for catch-up.
            var lastChangesetId = _cachingLayer.RawReader.GetLastChangesetIdAsync().GetAwaiter().GetResult();
            var lastMessageSequence = _messageStorage.GetLastMessageSequenceAsync().GetAwaiter().GetResult();

            var (searchIndex, mustRebuildObjectsIndex, messageSearchIndex, mustRebuildMessagesIndex) =
                base.CreateAndUpdate(indexFolder, messageIndexFoleder, typesCache, forceReindex, fixIndex);

            _searchIndex = searchIndex;
            _messageSearchIndex = messageSearchIndex;

            // After a rebuild the marker is set to the changeset id read above, so catch-up starts
            // there instead of from whatever the old file held.
            if (mustRebuildObjectsIndex)
                WriteData(_searchIndex.IndexFolder, CHANGESET_ID_FILE_NAME, lastChangesetId);

            var lastProcessedChangesetId = ReadData(_searchIndex.IndexFolder, CHANGESET_ID_FILE_NAME);
            _objectsProcessor = new CatchUpProcessor(lastProcessedChangesetId, CatchUpObjectsAsync, UpdateMetrics);

            // The marker follows ProcessedUpTo at each commit, so a restart resumes from the
            // position recorded at the last commit.
            _searchIndex.OnCommit += (o, e) =>
            {
                WriteData(_searchIndex.IndexFolder, CHANGESET_ID_FILE_NAME, _objectsProcessor.ProcessedUpTo);
            };

            // The task is discarded, so CreateAndUpdate returns without waiting for catch-up to
            // the changeset id read above.
            _ = _objectsProcessor.ProcessAsync(lastChangesetId);

            if (mustRebuildMessagesIndex)
                WriteData(_messageSearchIndex.IndexFolder, MESSAGE_SEQUENCE_FILE_NAME, lastMessageSequence);

            // Unlike the object marker, a missing message marker can be rebuilt from the legacy
            // file.
            var lastProcessedMessageSequence = ReadOrMigrateMessageSequenceMarker();
            _messagesProcessor = new CatchUpProcessor(lastProcessedMessageSequence, CatchUpMessagesAsync, UpdateMetrics);

            _messageSearchIndex.OnCommit += (o, e) =>
            {
                WriteData(_messageSearchIndex.IndexFolder, MESSAGE_SEQUENCE_FILE_NAME, _messagesProcessor.ProcessedUpTo);
            };

            // As for objects, this catch-up task is not awaited.
            _ = _messagesProcessor.ProcessAsync(lastMessageSequence);

            return (_searchIndex, mustRebuildObjectsIndex, _messageSearchIndex, mustRebuildMessagesIndex);
        }

        private async Task CatchUpObjectsAsync(long fromExclusive, long toInclusive)
        {
            // The processor gives an exclusive lower bound, but changeset loading takes an
            // inclusive one: from 10 to 15 loads changesets 11 through 15.
            var changesets = await _cachingLayer.GetChangesetsAsync(fromExclusive + 1, toInclusive);
            // Collecting ids in a set means an object changed in several of those changesets is
            // reindexed once.
            var ids = new HashSet<Guid>();
            foreach (var changeset in changesets)
            {
                ids.UnionWith(changeset.Changed);
            }
            await ParallelObjectIndexUpdater.UpdateAsync(ids, _cachingLayer, _searchIndex);
        }

        private async Task CatchUpMessagesAsync(long fromExclusive, long toInclusive)
        {
            // Here fromExclusive is passed as is, and int.MaxValue as the limit loads the whole
            // range in one call; messages are then indexed one at a time in the order returned.
            var messages = await _messageStorage.GetTextMessagesBySequenceAsync(fromExclusive, toInclusive, int.MaxValue);
            foreach (var message in messages)
            {
                await _messageSearchIndex.UpdateAsync(message);
            }
        }

        protected override double IndexingPercentComplete
        {
            get => _indexingPercentsComplete;
            set
            {
                // A value is announced when it exceeds the last announced one by more than one
                // point, or is 0 or 100. Since 1 - double.Epsilon rounds to 1, going from 5 to 6.0
                // is not enough, while 6.5 is and is announced as 6 because the cast truncates. A
                // drop is announced only when the value is 0 or 100.
                const ushort TOLERANCE_PERCENT = 1;
                if (IsDifferEnough(value, _lastNotifiedPercents, TOLERANCE_PERCENT)
                    || IsZero(value)
                    || Is100(value))
                {
                    _lastNotifiedPercents = (ushort)value;
                    _databaseListener?.NotifyIndexingStateChanged(_databaseName, _lastNotifiedPercents);
                }
                // The stored value changes on every set, whether or not the listener was told.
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
                // A request arriving while the database is already in Indexing logs and returns
                // without doing any work.
                var state = _databaseStateProvider.GetDatabaseState(_databaseName);
                if (state.Value == DatabaseState.Indexing)
                {
                    Logger.Info($"Database [{_databaseName}] is already indexing");
                    return;
                }

                _databaseStateProvider.SetDatabaseState(_databaseName, DatabaseState.Indexing);

                // With neither flag set, the state still goes to Indexing and then on through the
                // state machine with no index work.
                if (parameters.NeedReindexObjects || parameters.NeedReindexMessages)
                {
                    await ReindexCoreAsync(parameters);
                }

                // ReindexCoreAsync catches its own errors and cancellation. This log and
                // MoveThroughStateMachine therefore also run after a core step that failed and
                // marked the database Broken.
                Logger.Info($"Indexing {_databaseName} is completed");
                _databaseStateProvider.MoveThroughStateMachine(_databaseName);
            }
            catch (OperationCanceledException)
            {
                Logger.Info($"Indexing [{_databaseName}] cancelled.");
            }
            catch (Exception ex)
            {
                // Failures before ReindexCoreAsync starts, such as reading or setting state, mark
                // the database Broken.
                _databaseStateProvider.SetDatabaseState(_databaseName, DatabaseState.Broken, true, ex.Message);
                Logger.Error($"Database [{_databaseName}] indexing error", ex);
            }
        }

        private async Task ReindexCoreAsync(IReindexParameters reindexParameters)
        {
            try
            {
                var state = _databaseStateProvider.GetDatabaseState(_databaseName);
                // A database already Broken or Stopped is not reindexed, even though its state
                // was just set to Indexing.
                if (state.Value == DatabaseState.Broken || state.Value == DatabaseState.Stopped)
                {
                    Logger.Warn($"Unable to reindex [{_databaseName}] in {state} state");
                    return;
                }

                // Objects are reindexed before messages, and each step is skipped when its flag is
                // off or its index is null.
                if (reindexParameters.NeedReindexObjects && reindexParameters.ObjectSearchIndex is not null)
                    await ReindexObjectsAsync(reindexParameters.ObjectSearchIndex, Logger);

                if (reindexParameters.NeedReindexMessages &&  reindexParameters.MessageSearchIndex is not null)
                    await ReindexMessagesAsync(reindexParameters.MessageSearchIndex, Logger);
            }
            catch (OperationCanceledException)
            {
                Logger.Info($"Indexing [{_databaseName}] cancelled.");
            }
            catch (Exception ex)
            {
                _databaseStateProvider.SetDatabaseState(_databaseName, DatabaseState.Broken, true, ex.Message);
                Logger.Error($"Database [{_databaseName}] indexing error", ex);
            }
        }

        private async Task ReindexObjectsAsync(IObjectSearchIndex searchIndex, ILog logger)
        {
            logger.Info($"Reindexing objects [{_databaseName}]");

            // Setting the flag through UpdateMetrics raises a metrics event at the start. The
            // finally raises another with the flag cleared, even when indexing throws or is
            // cancelled.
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
        /// The state change is applied first so the event raised next carries it.
        /// </summary>
        private void UpdateMetrics(Action action)
        {
            action.Invoke();
            UpdateMetrics();
        }

        private void UpdateMetrics()
        {
            // Before CreateAndUpdate the processors are null, and their positions are reported as
            // 0.
            _metricsEventsInvoker.RaiseSearchIndexChanged(
                _isFullObjectsReindexingInProgress,
                _isFullMessagesReindexingInProgress,
                _objectsProcessor?.TargetUpTo ?? 0,
                _objectsProcessor?.ProcessedUpTo ?? 0,
                _messagesProcessor?.TargetUpTo ?? 0,
                _messagesProcessor?.ProcessedUpTo ?? 0);
        }

        /// <summary>
        /// Percentages arrive as doubles, so values within 1e-05 of 0 or 100 count as exact.
        /// </summary>
        private bool IsZero(double num) => Math.Abs(num - 0.0) < 1e-05;
        private bool Is100(double num) => Math.Abs(num - 100.0) < 1e-05;
        private bool IsDifferEnough(double a, double b, double enoughDistinction) => a - b > enoughDistinction - double.Epsilon;

        protected override Task<long> GetObjectsCountAsync() => _cachingLayer.RawReader.GetObjectsCountAsync();
        protected override Task<long> GetMessagesCountAsync() => _messageStorage.GetAllMessagesCountAsync();

        protected override async Task<IReadOnlyList<Guid>> GetAllObjectIdsAsync()
        {
            return await _cachingLayer.RawReader.LoadAllObjectIdsAsync();
        }

        protected override async Task<IReadOnlyList<INObject>> LoadObjectsAsync(IReadOnlyList<Guid> ids)
        {
            return await _cachingLayer.RawReader.LoadObjectsAsync(ids);
        }

        /// <summary>
        /// Paging runs with CancellationToken.None, so it cannot be cancelled from here.
        /// </summary>
        protected override Task<IReadOnlyList<DMessage>> LoadAllTextMessagesAsync(long limit, long offset)
                    => _messageStorage.LoadAllTextMessagesAsync(limit, offset, System.Threading.CancellationToken.None);

        /// <summary>
        /// Only processed changesets drive this updater; the other Redis callbacks do nothing.
        /// </summary>
        Task IRedisCallbackListener.OnChangesetProcessedAsync(DChangeset notification)
            => UpdateUpToChangesetAsync(notification.Id);

        void IRedisCallbackListener.OnMetadataChanged(DMetadataChangeset data) { }
        Task IRedisCallbackListener.OnOrgUnitsChangedAsync(OrganisationUnitChangeset data) => Task.CompletedTask;
        Task IRedisCallbackListener.OnPeopleChangedAsync(PersonChangeset data) => Task.CompletedTask;
        void IRedisCallbackListener.OnNotification(RedisNotificationData data) { }
        void IRedisCallbackListener.OnCustomNotification(RedisCustomNotificationData data) { }
        void IRedisCallbackListener.OnRuleMatched(RedisRuleData data) { }
        public void OnSettingsChangeNotification(RedisSettingChangeNotificationData data)
        {
        }

        /// <summary>
        /// Reads the message sequence marker, migrating from a legacy
        /// <c>message_id</c> ticks file and/or falling back to a full catch-up when
        /// neither file exists. After migration the legacy file is left in place.
        /// </summary>
        private long ReadOrMigrateMessageSequenceMarker()
        {
            // Once a sequence file exists, the legacy file is no longer read.
            var sequenceFile = System.IO.Path.Combine(_messageSearchIndex.IndexFolder, MESSAGE_SEQUENCE_FILE_NAME);
            if (System.IO.File.Exists(sequenceFile))
                return ReadData(_messageSearchIndex.IndexFolder, MESSAGE_SEQUENCE_FILE_NAME);

            var legacyFile = System.IO.Path.Combine(_messageSearchIndex.IndexFolder, LEGACY_MESSAGE_ID_FILE_NAME);
            if (!System.IO.File.Exists(legacyFile))
            {
                Logger.Info("Message sequence marker not found (neither message_sequence nor message_id). Starting message catch-up from sequence 0.");
                return 0;
            }

            try
            {
                // The legacy file holds a DateTime tick count as invariant-culture text; a count
                // of zero or less gives sequence 0.
                var legacyTicks = long.Parse(System.IO.File.ReadAllText(legacyFile), CultureInfo.InvariantCulture);
                if (legacyTicks <= 0)
                    return 0;

                var legacyMarker = new DateTime(legacyTicks, DateTimeKind.Utc);
                // The date becomes the highest sequence stored up to that server date, and that
                // sequence is saved as the new marker so later starts read it directly.
                var sequence = _messageStorage.GetMaxSequenceUpToServerDateAsync(legacyMarker).GetAwaiter().GetResult();
                Logger.Info($"Migrating message index marker: legacy date {legacyMarker:O} (ticks {legacyTicks}) -> sequence {sequence}.");
                WriteData(_messageSearchIndex.IndexFolder, MESSAGE_SEQUENCE_FILE_NAME, sequence);
                return sequence;
            }
            catch (Exception e)
            {
                // Unparsable text or a failed lookup both give 0, so catch-up covers every message
                // sequence.
                Logger.Error($"Failed to migrate legacy message marker at {legacyFile}. Falling back to full message catch-up from sequence 0.", e);
                return 0;
            }
        }

        /// <summary>
        /// Exposes the base class SearchesHost through the interface.
        /// </summary>
        ISearchesHost ISearchIndexUpdater.SearchesHost => SearchesHost;
    }
}
