/*
 * Routes each metadata or change update to the wrapped search index inside a transaction from the
 * storage, committing only after the inner update returns; if it throws, Commit is skipped and the
 * using block disposes the open transaction.
 */
using System;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    internal class TransactionSearchIndex : ISearchIndex, IDisposable
    {
        private readonly ISearchIndex _searchIndex;
        private readonly ITransactionStorage _serverStorage;

        public TransactionSearchIndex(ISearchIndex searchIndex, ITransactionStorage serverStorage)
        {
            _searchIndex = searchIndex;
            _serverStorage = serverStorage;
        }

        public void Update(DMetadata metadata)
        {
            using (var tr = _serverStorage.BeginTransaction())
            {
                _searchIndex.Update(metadata);
                tr.Commit();
            }
        }

        public void Update(DChange change)
        {
            using (var tr = _serverStorage.BeginTransaction())
            {
                _searchIndex.Update(change);
                tr.Commit();
            }
        }

        /// <summary>
        /// Does nothing; neither the wrapped index nor the storage is disposed here.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
