using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Lucene.Net.Index;
using Lucene.Net.Store;
using log4net;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Search
{
    /// <summary>
    /// Opens the object and message search indexes of a database and rebuilds them from the
    /// storage the subclass reads: at once when an index folder holds no index yet (or a rebuild
    /// is forced), later on request through EnqueueReindex. Rebuilds run one after another on a
    /// background task. The subclass keeps the indexes current between rebuilds and stores its
    /// progress markers with WriteData/ReadData.
    /// </summary>
    public abstract class SearchIndexUpdater : ISearchIndexUpdater, IDisposable
    {
        protected static readonly ILog Logger = LogManager.GetLogger(typeof(SearchIndexUpdater));

        private const int OBJECTS_BATCH_SIZE = 1000;
        private const int MESSAGES_BATCH_SIZE = 1000;

        private readonly IIndexFactory _indexFactory;
        private readonly Func<Guid, Task<INMessage>> _getMessage;
        private readonly object _reindexLock = new object();
        private Task _reindexQueue = Task.CompletedTask;
        private bool _isDisposed;

        protected SearchIndexUpdater(IIndexFactory indexFactory, Func<Guid, Task<INMessage>> getMessage)
        {
            _indexFactory = indexFactory ?? throw new ArgumentNullException(nameof(indexFactory));
            _getMessage = getMessage ?? throw new ArgumentNullException(nameof(getMessage));
        }

        /// <summary>
        /// The host of the live searches on the object index, set by CreateAndUpdate; null before
        /// it (callers check for null).
        /// </summary>
        public ISearchesHost SearchesHost { get; protected set; }

        /// <summary>
        /// Rebuild progress, 0 to 100.
        /// </summary>
        protected virtual double IndexingPercentComplete { get; set; }

        /// <summary>
        /// Opens both indexes. A missing index, or forceReindex, gives true for it in the result
        /// and queues a full rebuild of it; fixIndex checks and repairs an existing index first.
        /// </summary>
        public virtual (IObjectSearchIndex, bool mustRebuildObjectsIndex, IMessageSearchIndex, bool mustRebuildMessagesIndex)
            CreateAndUpdate(string indexFolder, string messageIndexFolder, ISearchTypesCache typesCache,
                            bool forceReindex = false, bool fixIndex = false)
        {
            var mustRebuildObjectsIndex = forceReindex || !IndexExists(indexFolder);
            var mustRebuildMessagesIndex = forceReindex || !IndexExists(messageIndexFolder);

            System.IO.Directory.CreateDirectory(indexFolder);
            System.IO.Directory.CreateDirectory(messageIndexFolder);

            var searchIndex = new SearchIndex(indexFolder, _indexFactory, typesCache, fixIndex);
            var messageSearchIndex = new MessageSearchIndex(messageIndexFolder, _indexFactory, _getMessage, fixIndex);
            SearchesHost = new SearchesHost(searchIndex, CreateAccessLookup());

            if (mustRebuildObjectsIndex || mustRebuildMessagesIndex)
            {
                Logger.Info($"Search indexes to rebuild: objects {mustRebuildObjectsIndex}, messages {mustRebuildMessagesIndex}");
                EnqueueReindex(new ReindexParameters
                {
                    NeedReindexObjects = mustRebuildObjectsIndex,
                    NeedReindexMessages = mustRebuildMessagesIndex,
                    ObjectSearchIndex = searchIndex,
                    MessageSearchIndex = messageSearchIndex
                });
            }

            return (searchIndex, mustRebuildObjectsIndex, messageSearchIndex, mustRebuildMessagesIndex);
        }

        /// <summary>
        /// Queues a rebuild; it starts when the rebuilds queued before it have finished.
        /// </summary>
        protected void EnqueueReindex(IReindexParameters parameters)
        {
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));
            lock (_reindexLock)
            {
                if (_isDisposed)
                    return;
                _reindexQueue = _reindexQueue
                    .ContinueWith(_ => RunReindexAsync(parameters), TaskScheduler.Default)
                    .Unwrap();
            }
        }

        /// <summary>
        /// Clears the object index and fills it again with every stored object.
        /// </summary>
        protected async Task UpdateIndexesAsync(IObjectSearchIndex searchIndex)
        {
            var total = await GetObjectsCountAsync();
            IndexingPercentComplete = 0;
            searchIndex.Clear();

            var ids = await GetAllObjectIdsAsync();
            long done = 0;
            for (var start = 0; start < ids.Count; start += OBJECTS_BATCH_SIZE)
            {
                ThrowIfDisposed();
                var batch = ids.Skip(start).Take(OBJECTS_BATCH_SIZE).ToList();
                var objects = await LoadObjectsAsync(batch);
                foreach (var obj in objects)
                {
                    if (obj != null)
                        searchIndex.Update(new DChange(null, obj.Dto));
                }

                done += batch.Count;
                IndexingPercentComplete = Percent(done, total);
            }

            IndexingPercentComplete = 100;
        }

        /// <summary>
        /// Clears the message index and fills it again with every stored text message; an edited
        /// message gets the text of its last edit.
        /// </summary>
        protected async Task UpdateIndexesAsync(IMessageSearchIndex searchIndex)
        {
            var total = await GetMessagesCountAsync();
            IndexingPercentComplete = 0;
            searchIndex.Clear();

            long offset = 0;
            while (true)
            {
                ThrowIfDisposed();
                var messages = await LoadAllTextMessagesAsync(MESSAGES_BATCH_SIZE, offset);
                if (messages == null || messages.Count == 0)
                    break;

                foreach (var message in messages)
                {
                    await searchIndex.UpdateAsync(message);
                    await ApplyLastEditAsync(searchIndex, message);
                }

                offset += messages.Count;
                IndexingPercentComplete = Percent(offset, total);
            }

            IndexingPercentComplete = 100;
        }

        /// <summary>
        /// Writes a progress marker as a number in a file of the index folder.
        /// </summary>
        protected static void WriteData(string folder, string fileName, long value)
        {
            File.WriteAllText(Path.Combine(folder, fileName), value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Reads a marker written by WriteData; a missing or unreadable file gives 0.
        /// </summary>
        protected static long ReadData(string folder, string fileName)
        {
            var path = Path.Combine(folder, fileName);
            if (!File.Exists(path))
                return 0;
            return long.TryParse(File.ReadAllText(path).Trim(), System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture, out var value)
                ? value
                : 0;
        }

        protected abstract IInheritableAccessLookup CreateAccessLookup();

        protected abstract Task ReindexAsync(IReindexParameters parameters);

        protected abstract Task<List<DMessage>> GetRelatedMessagesAsync(INMessage message);

        protected abstract Task<long> GetObjectsCountAsync();

        protected abstract Task<long> GetMessagesCountAsync();

        protected abstract Task<IReadOnlyList<Guid>> GetAllObjectIdsAsync();

        protected abstract Task<IReadOnlyList<INObject>> LoadObjectsAsync(IReadOnlyList<Guid> ids);

        protected abstract Task<IReadOnlyList<DMessage>> LoadAllTextMessagesAsync(long limit, long offset);

        public virtual void Dispose()
        {
            lock (_reindexLock)
            {
                _isDisposed = true;
            }
            SearchesHost?.Dispose();
        }

        private async Task RunReindexAsync(IReindexParameters parameters)
        {
            if (_isDisposed)
                return;
            try
            {
                await ReindexAsync(parameters);
            }
            catch (Exception e)
            {
                Logger.Error("Search index rebuild failed", e);
            }
        }

        private async Task ApplyLastEditAsync(IMessageSearchIndex searchIndex, DMessage message)
        {
            var related = await GetRelatedMessagesAsync(message);
            var lastEdit = related?
                .Where(m => m.Type == MessageType.EditTextMessage)
                .OrderBy(m => m.ServerDate ?? DateTime.MinValue)
                .LastOrDefault();
            var text = lastEdit?.GetMessageData<DTextMessageData>()?.Text;
            if (!string.IsNullOrEmpty(text))
                searchIndex.UpdateSingleMessage(message.Id, message.ServerDate, message.ChatId, text);
        }

        private void ThrowIfDisposed()
        {
            if (_isDisposed)
                throw new OperationCanceledException("The search index updater is disposed");
        }

        private static double Percent(long done, long total)
        {
            if (total <= 0)
                return 100;
            return Math.Min(100.0, done * 100.0 / total);
        }

        private static bool IndexExists(string folder)
        {
            if (!System.IO.Directory.Exists(folder))
                return false;
            using (var directory = FSDirectory.Open(new DirectoryInfo(folder), NoLockFactory.GetNoLockFactory()))
            {
                return DirectoryReader.IndexExists(directory);
            }
        }
    }
}
