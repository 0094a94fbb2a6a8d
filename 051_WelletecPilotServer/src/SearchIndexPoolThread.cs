/*
 * Lets another pool be shared across threads by holding one lock around each GetSearchIndex and
 * Dispose call, so through this wrapper the inner pool never runs two of them at once.
 */
using Welletec.Pilot.Core.Search;

namespace Welletec.Pilot.Server
{
    internal class SearchIndexPoolThread : ISearchIndexPool
    {
        private readonly ISearchIndexPool _pool;
        private readonly object _lockObject = new object();

        public SearchIndexPoolThread(ISearchIndexPool pool)
        {
            _pool = pool;
        }

        public ISearchIndex GetSearchIndex(string storageFile)
        {
            lock (_lockObject)
            {
                return _pool.GetSearchIndex(storageFile);
            }
        }

        public void Dispose()
        {
            lock (_lockObject)
            {
                _pool.Dispose();
            }
        }
    }
}
