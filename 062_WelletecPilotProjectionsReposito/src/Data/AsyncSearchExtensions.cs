/*
 * Runs a one-off server search and returns the found objects fully loaded. RunRemoteSearchAsync
 * first checks that the connection is online. It then registers a search under a fresh id with a
 * private listener, awaits the listener's task until a remote result arrives, and removes the
 * search. Finally it passes the found ids to an object loader and returns the loaded objects as a
 * list. The listener turns the callback-based search interface into a task through a
 * TaskCompletionSource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.ProjectionsRepository.Data
{
    public static class AsyncSearchExtensions
    {
        /// <summary>
        /// Gets objects located on server
        /// </summary>
        /// <param name="request">Search parameters</param>
        /// <param name="dispatcher">Dispatcher for the search listener</param>
        /// <returns>Loaded objects</returns>
        /// <exception cref="InvalidOperationException">No connection to server</exception>
        public static async Task<IReadOnlyList<IObject>> RunRemoteSearchAsync(this IContextWrapper context, DSearchRequest request, IContextThreadDispatcher dispatcher)
        {
            // This listener is used only for the IsOnline check and for the loader below, so it
            // gets a throwaway dispatcher instead of the caller's.
            var connectionListener = context.GetConnectionListener(new DummyDispatcher());
            if (!connectionListener.IsOnline)
                throw new InvalidOperationException("Search is not available in offline mode");

            var repository = context.GetRepository();

            var searchId = Guid.NewGuid();
            SearchListener listener = new SearchListener(dispatcher);
            // A normal GCHandle roots the listener, so the garbage collector cannot reclaim it
            // while the search is outstanding; the finally block frees the handle whether or not
            // the wait completes normally.
            var listenerHandle = GCHandle.Alloc(listener, GCHandleType.Normal);
            IEnumerable<Guid> ids;
            try
            {
                repository.AddSearch(new DSearchDefinition(searchId, request), listener);
                ids = await listener.WaitAsync();
                repository.RemoveSearch(searchId);
            }
            finally
            {
                listenerHandle.Free();
            }
            // The search yields only ids; loading them at high priority turns them into objects.
            var searchLoader = new AsyncObjectLoader(repository, connectionListener, null, OperationPriority.High);
            return (await searchLoader.LoadAsync(ids)).ToList();
        }

        private class SearchListener : ISearchListener, IDispatchingListener
        {
            private readonly IContextThreadDispatcher _dispatcher;
            private readonly TaskCompletionSource<IEnumerable<Guid>> _tcs = new TaskCompletionSource<IEnumerable<Guid>>();

            public SearchListener(IContextThreadDispatcher dispatcher)
            {
                _dispatcher = dispatcher;
            }

            public IContextThreadDispatcher Dispatcher
            {
                get
                {
                    return _dispatcher;
                }
            }

            public Task<IEnumerable<Guid>> WaitAsync()
            {
                return _tcs.Task;
            }

            public void UpdateSearchResult(Guid searchDefinitionId, IEnumerable<Guid> found, long totalResults, SearchResultKind searchResultsKind)
            {
                // Results of any other kind are ignored, so the wait ends only on a remote result;
                // TrySetResult turns later remote updates into no-ops.
                if (searchResultsKind != SearchResultKind.Remote)
                    return;
                _tcs.TrySetResult(found);
            }
        }
    }
}
