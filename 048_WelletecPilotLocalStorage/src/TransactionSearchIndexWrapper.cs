/*
 * Wraps another search index so that each update runs inside a transaction opened on the local
 * storage and committed only after the inner update returns. If the inner update throws, Commit is
 * skipped and the using block disposes the transaction without committing.
 */
using System;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    internal class TransactionSearchIndexWrapper : ISearchIndex, IDisposable
    {
        private readonly ISearchIndex _searchIndex;
        private readonly LocalStorage _localStorage;

        public TransactionSearchIndexWrapper(ISearchIndex searchIndex, LocalStorage localStorage)
        {
            // Both dependencies are checked at construction, so a missing one fails here and not
            // on the first update.
            if (localStorage == null)
                throw new ArgumentNullException("localStorage");

            if (searchIndex == null)
                throw new ArgumentNullException("searchIndex");

            _searchIndex = searchIndex;
            _localStorage = localStorage;
        }

        public void Update(DMetadata metadata)
        {
            using (var transaction = _localStorage.BeginTransaction())
            {
                _searchIndex.Update(metadata);
                transaction.Commit();
            }
        }

        public void Update(DChange change)
        {
            using (var transaction = _localStorage.BeginTransaction())
            {
                _searchIndex.Update(change);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Nothing is released; the wrapped index and the storage are not disposed by the wrapper.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
