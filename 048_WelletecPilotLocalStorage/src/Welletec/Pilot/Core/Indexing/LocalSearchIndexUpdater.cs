/*
 * Feeds the search indexes from the local stores. The base SearchIndexUpdater drives creation and
 * reindexing, and this class supplies the data through overrides that count, list and load objects
 * and text messages from the local storage and the message storage. Open must be called first;
 * until then both indexes are null and updates are skipped. After that, changes and messages are
 * indexed synchronously as they arrive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.LocalStorage.Messages;

namespace Welletec.Pilot.Core.Indexing
{
    /// <summary>
    /// The search indexes of the client's local cache: the objects of the local storage and the
    /// text messages of the messages storage, rebuilt from them when an index folder is missing
    /// and kept up to date with each change and message the client sees.
    /// </summary>
    class LocalSearchIndexUpdater : SearchIndexUpdater, ILocalSearchIndexUpdater
    {
        private readonly ILocalStorage _localStorage;
        private readonly IIndexingMessageStorageReader _messageStorage;
        private readonly IExceptionListener _exceptionListener;
        private IObjectSearchIndex _objectSearchIndex;
        private IMessageSearchIndex _messageSearchIndex;

        /// <summary>
        /// The base gets an index factory and a lookup that reads one message from the message
        /// storage and wraps it in a completed task.
        /// </summary>
        public LocalSearchIndexUpdater(ILocalStorage localStorage, IIndexingMessageStorageReader messageStorage, IExceptionListener exceptionListener)
            : base(new IndexFactory(), id => Task.FromResult(messageStorage.SelectMessage(id)))
        {
            _localStorage = localStorage ?? throw new ArgumentNullException(nameof(localStorage));
            _messageStorage = messageStorage;
            _exceptionListener = exceptionListener;
        }

        public IObjectSearchIndex ObjectSearchIndex => _objectSearchIndex;

        public IMessageSearchIndex MessageSearchIndex => _messageSearchIndex;

        public void Open(string indexFolder, string messageIndexFolder, ISearchTypesCache typesCache)
        {
            (_objectSearchIndex, _, _messageSearchIndex, _) = CreateAndUpdate(indexFolder, messageIndexFolder, typesCache);
        }

        public void Update(IReadOnlyList<INChange> changes, Action<IReadOnlyList<INChange>> postAction)
        {
            // An indexing failure is logged and passed to the exception listener, and the rest of
            // the changes in the list are then not indexed.
            try
            {
                foreach (var change in changes)
                    _objectSearchIndex?.Update(change);
            }
            catch (Exception e)
            {
                Logger.Error("Local search index update failed", e);
                _exceptionListener?.HandleError(e);
            }
            // postAction always runs with the same changes, whether indexing worked, failed or was
            // skipped for lack of an index.
            postAction(changes);
        }

        public void Update(IReadOnlyList<INMessage> messages)
        {
            if (_messageSearchIndex == null)
                return;
            foreach (var message in messages)
                _messageSearchIndex.UpdateAsync(message).GetAwaiter().GetResult();
        }

        protected override IInheritableAccessLookup CreateAccessLookup()
        {
            return new StoredAccessLookup(_localStorage);
        }

        protected override async Task ReindexAsync(IReindexParameters parameters)
        {
            // Objects are reindexed before messages; messages are skipped when no message storage
            // was given.
            if (parameters.NeedReindexObjects && parameters.ObjectSearchIndex != null)
                await UpdateIndexesAsync(parameters.ObjectSearchIndex);
            if (parameters.NeedReindexMessages && parameters.MessageSearchIndex != null && _messageStorage != null)
                await UpdateIndexesAsync(parameters.MessageSearchIndex);
        }

        protected override Task<List<DMessage>> GetRelatedMessagesAsync(INMessage message)
        {
            return Task.FromResult(_messageStorage.LoadRelatedMessages(message.Id));
        }

        protected override Task<long> GetObjectsCountAsync() => Task.FromResult(_localStorage.GetObjectsCount());

        protected override Task<long> GetMessagesCountAsync() => Task.FromResult(_messageStorage.GetAllTextMessagesCount());

        protected override Task<IReadOnlyList<Guid>> GetAllObjectIdsAsync() => _localStorage.GetAllObjectsGuidsAsync();

        protected override Task<IReadOnlyList<INObject>> LoadObjectsAsync(IReadOnlyList<Guid> ids)
        {
            // Objects are loaded one at a time, one per id and in the order of the ids.
            return Task.FromResult<IReadOnlyList<INObject>>(ids.Select(_localStorage.LoadObject).ToList());
        }

        protected override Task<IReadOnlyList<DMessage>> LoadAllTextMessagesAsync(long limit, long offset)
        {
            return Task.FromResult<IReadOnlyList<DMessage>>(_messageStorage.GetAllTextMessages(limit, offset));
        }

        public override void Dispose()
        {
            // The base is disposed before the indexes this class created in Open.
            base.Dispose();
            _objectSearchIndex?.Dispose();
            _messageSearchIndex?.Dispose();
        }

        /// <summary>
        /// The access records of an object as the local storage holds them.
        /// </summary>
        private sealed class StoredAccessLookup : IInheritableAccessLookup
        {
            private readonly ILocalStorage _localStorage;

            public StoredAccessLookup(ILocalStorage localStorage)
            {
                _localStorage = localStorage;
            }

            public bool TryGetInheritableAccess(Guid objectId, out IReadOnlyList<AccessRecord> records)
            {
                var obj = _localStorage.LoadObject(objectId);
                // A missing object gives false and null records; a found object gives true with
                // its access list as stored.
                records = obj?.Access;
                return obj != null;
            }
        }
    }
}
