/*
 * Gives report code blocking calls for searching and loading repository data. Object loads and
 * searches are started on the provider's dispatcher with BeginInvoke. The calling thread then
 * waits on an AutoResetEvent, set by the loader's success callback, by a switch to offline, or by
 * a ReportExceptionListener registered with the context. CheckResults turns an offline state or a
 * caught exception into a report exception. Loaded objects are filtered to those the current
 * person may view, while history, messages and chats are read straight from the repository by
 * blocking on its async calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ClientCore.Search;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Common.Search;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using ConnectionState = Welletec.Pilot.Core.ConnectionState;

namespace Welletec.Pilot.Pilot.Reports
{
    internal static class ReportDataSource
    {
        /// <summary>
        /// 10*60*1000 milliseconds is 600,000 ms, ten minutes; only Search uses it, while
        /// LoadObjects waits without a limit.
        /// </summary>
        private const int SEARCH_TIMEOUT = 10*60*1000;

        /// <summary>
        /// Runs the builder's query as a search string, then loads every found id; the access
        /// filter can make the result shorter than the found list.
        /// </summary>
        public static IList<IObject> SearchAndLoadObjects(IQueryBuilder queryBuilder, Guid? contextId, ReportDataProvider provider, IContextWrapper context)
        {
            return LoadObjects(Search(queryBuilder.ToString(), contextId, provider, context).Found, provider, context).ToList();
        }

        /// <summary>
        /// First throws InvalidOperationException when the list is empty, as happens when the
        /// loader returns nothing for the id or the current person lacks View access.
        /// </summary>
        public static IObject LoadObject(Guid id, ReportDataProvider provider, IContextWrapper context)
        {
            return LoadObjects(new[] { id }, provider, context).First();
        }

        public static IList<IObject> LoadObjects(IEnumerable<Guid> ids, ReportDataProvider provider, IContextWrapper context)
        {
            // An IList is used as given; any other sequence is enumerated once into a list, so Any
            // and the loader see the same ids.
            var idList = ids as IList<Guid> ?? ids.ToList();
            var result = new List<IObject>();
            // An empty id list returns at once, without dispatching or registering a listener.
            if (!idList.Any())
                return result;
            // The exception listener is registered before the load is dispatched, so an error
            // raised during loading can still wake this wait; the usings dispose the listener
            // before the event.
            using (var ev = new AutoResetEvent(false))
            using (var _ = new ReportExceptionListener(context, ev))
            {
                var loader = new ReportObjectsLoader(idList, provider, ev, result);
                provider.Dispatcher.BeginInvoke(new Action(loader.Load));
                // No timeout here: the wait ends only when the loader signals success or offline,
                // or the exception listener fires.
                ev.WaitOne();
                // Offline takes precedence over an exception when both were recorded.
                CheckResults(loader.IsOffline, _.Exception);
                return GetAccessableObjects(result, provider);
            }
        }

        public static IEnumerable<INHistoryItem> LoadHistoryItems(IReadOnlyCollection<Guid> ids, ReportDataProvider provider)
        {
            // An empty id set returns an empty sequence without calling the repository.
            if (!ids.Any())
                return Enumerable.Empty<INHistoryItem>();

            // GetAwaiter().GetResult() blocks the caller and rethrows the task's own exception
            // rather than an AggregateException. LoadMessages and LoadChat use the same pattern
            // and bypass the dispatcher and the exception listener.
            return provider.Repository.GetHistoryItemsAsync(ids).GetAwaiter().GetResult().ToList();
        }

        public static List<INMessage> LoadMessages(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxNumber, ReportDataProvider provider)
        {
            return provider.Repository.LoadMessagesAsync(chatId, dateFromUtc, dateToUtc, maxNumber).GetAwaiter().GetResult();
        }

        public static INChatInfo LoadChat(Guid chatId, ReportDataProvider provider)
        {
            return provider.Repository.LoadChatAsync(chatId).GetAwaiter().GetResult();
        }

        private static IList<IObject> GetAccessableObjects(IEnumerable<IObject> result, ReportDataProvider provider)
        {
            // The security service and the current person are fetched once and reused for every
            // object in the list.
            var objectSecurity = provider.Repository.GetObjectSecurity();
            var person = provider.Repository.CurrentPerson();
            // Access is computed one object at a time and blocks on each async call; only objects
            // whose level includes View are kept.
            return result.Where(x => objectSecurity.CalcAccessAsync(x.Source, AccessSubject.ByPerson(person), AccessFlags.None).GetAwaiter().GetResult().HasFlag(AccessLevel.View)).ToList();
        }

        public static DSearchResult Search(string query, Guid? contextId, ReportDataProvider provider, IContextWrapper context)
        {
            // The context filter is added only for a real context id; null, Guid.Empty and the
            // root id all search without it. For query "q", the result is "q", a space, then the
            // built Context clause.
            if (contextId != null && contextId != Guid.Empty && contextId != DObject.RootId)
            {
                var builder = QueryBuilderFactory.CreateEmptyQueryBuilder();
                builder.Must(ObjectFields.Context.Be(contextId.Value));
                query = string.Format("{0} {1}", query, builder);
            }
            // A fresh id lets the listener recognise this search's updates; MaxResults is
            // int.MaxValue, so the result count isn't capped.
            var search = new DSearchDefinition { Id = Guid.NewGuid(), Request = { SearchKind = SearchKind.Custom, SearchString = query, MaxResults = int.MaxValue } };

            // Disposal runs in reverse order: the loader unsubscribes and removes the search
            // first, then the exception listener is unregistered, then the event is released. This
            // also happens when the timeout throws.
            using (var searchEvent = new AutoResetEvent(false))
            using (var exceptionListener = new ReportExceptionListener(context, searchEvent))
            using (var searchLoader = new SearchResultsLoader(search, provider, searchEvent, provider.Dispatcher))
            {
                provider.Dispatcher.BeginInvoke(new Action(searchLoader.Search));
                if (!searchEvent.WaitOne(SEARCH_TIMEOUT))
                    throw new ReportException("Search timeout exceeded");
                CheckResults(searchLoader.IsOffline, exceptionListener.Exception);
                // The offline and error paths set their flag before signalling and then throw in
                // CheckResults, so reaching this line means the remote listener's callback stored
                // the result.
                return searchLoader.SearchResult;
            }
        }

        private static void CheckResults(bool isOffline, Exception exception)
        {
            if (isOffline)
                throw new ReportExpectedException(Resources.SwitchedToOfflineMode);
            // Only the message of the caught exception is carried into the ReportException; its
            // type and stack trace are not.
            if (exception != null)
                throw new ReportException(exception.Message);
        }

        /// <summary>
        /// Runs on the dispatcher thread, fills the caller's result list, then wakes the waiting
        /// caller through the shared event.
        /// </summary>
        private class ReportObjectsLoader
        {
            private readonly IEnumerable<Guid> _ids;
            private readonly ReportDataProvider _provider;
            private readonly AutoResetEvent _ev;
            private readonly List<IObject> _result;
            private bool _isOffline;

            public ReportObjectsLoader(IEnumerable<Guid> ids, ReportDataProvider provider, AutoResetEvent ev, List<IObject> result)
            {
                _ids = ids;
                _provider = provider;
                _ev = ev;
                _result = result;
            }

            public bool IsOffline => _isOffline;

            public void Load()
            {
                // Objects are loaded at Low operation priority. The first callback adds the loaded
                // objects before signalling, and the second marks the load as offline.
                var loader = new ObjectsLoader(_provider.Repository, _provider.ConnectionListener, _provider.Dispatcher, OperationPriority.Low);
                new SimultaneousLoader(loader).Load(_ids, objs =>
                {
                    _result.AddRange(objs);
                    Signal();
                }, () =>
                {
                    _isOffline = true;
                    Signal();
                });
            }

            /// <summary>
            /// A late callback can arrive after LoadObjects has returned and disposed the event;
            /// Set then throws ObjectDisposedException, which is ignored.
            /// </summary>
            private void Signal()
            {
                try
                {
                    _ev.Set();
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        /// <summary>
        /// Matches search updates by id and kind and hands remote results to the callback;
        /// Dispatcher exposes the dispatcher given at construction.
        /// </summary>
        private class RemoteSearchListener : ISearchListener, IDispatchingListener
        {
            private readonly Guid _searchId;
            private readonly Action<DSearchResult> _onFound;
            private readonly IContextThreadDispatcher _dispatcher;

            public RemoteSearchListener(Guid searchId, Action<DSearchResult> onFound, IContextThreadDispatcher dispatcher = null)
            {
                _searchId = searchId;
                _onFound = onFound;
                _dispatcher = dispatcher;
            }

            public IContextThreadDispatcher Dispatcher => _dispatcher;

            public void UpdateSearchResult(Guid searchDefinitionId, IEnumerable<Guid> found, long totalResults, SearchResultKind searchResultsKind)
            {
                // Updates for other search ids and any result kind other than Remote are
                // ignored, so local and file updates never complete the wait.
                if (searchDefinitionId != _searchId || searchResultsKind != SearchResultKind.Remote)
                    return;
                _onFound(new DSearchResult { Found = found, SearchDefinitionId = searchDefinitionId, TotalResults = totalResults });
            }
        }

        private sealed class SearchResultsLoader : IDisposable
        {
            private ISearchListener _searchListener;
            private readonly DSearchDefinition _searchDefinition;
            private readonly ReportDataProvider _provider;
            private readonly AutoResetEvent _ev;
            private readonly IContextThreadDispatcher _dispatcher;
            private bool _isOffline;
            private DSearchResult _searchResult;

            public SearchResultsLoader(DSearchDefinition searchDefinition, ReportDataProvider provider, AutoResetEvent ev, IContextThreadDispatcher dispatcher = null)
            {
                _searchDefinition = searchDefinition;
                _provider = provider;
                _ev = ev;
                _dispatcher = dispatcher;
                // Subscribing in the constructor means a drop to offline is noticed even before
                // Search has run on the dispatcher.
                provider.ConnectionListener.ConnectionStateChanged += OnConnectionStateChanged;
            }

            public bool IsOffline => _isOffline;

            public DSearchResult SearchResult => _searchResult;

            public void Search()
            {
                // The listener is kept in a field and the search is registered under the
                // definition's id, which Dispose later uses to remove it.
                _searchListener = new RemoteSearchListener(_searchDefinition.Id, searchResult =>
                {
                    _searchResult = searchResult;
                    _ev.Set();
                }, _dispatcher);

                _provider.Repository.AddSearch(_searchDefinition, _searchListener);
            }

            private void OnConnectionStateChanged(object sender, ConnectionStateEventArgs e)
            {
                // Only Offline and Error count as offline; other state changes leave the wait
                // running.
                if (e.State != ConnectionState.Offline && e.State != ConnectionState.Error) return;
                _isOffline = true;
                _ev.Set();
            }

            /// <summary>
            /// Undoes the constructor's subscription and removes the search, even when no result
            /// arrived.
            /// </summary>
            public void Dispose()
            {
                _provider.ConnectionListener.ConnectionStateChanged -= OnConnectionStateChanged;
                _provider.Repository.RemoveSearch(_searchDefinition.Id);
            }
        }

        private class ReportExceptionListener : IExceptionListener, IDisposable
        {
            private readonly IContextWrapper _context;
            private readonly AutoResetEvent _ev;
            private Exception _exception;

            public ReportExceptionListener(IContextWrapper context, AutoResetEvent ev)
            {
                _context = context;
                _ev = ev;
                // Registration happens at construction and Dispose unregisters, so the listener is
                // attached only while its using block is open.
                _context.RegisterExceptionListener(this);
            }

            public Exception Exception => _exception;

            bool IExceptionListener.HandleError(Exception ex)
            {
                // A later error overwrites an earlier one, so only the last is reported.
                _exception = ex;
                _ev.Set();
                return true;
            }

            public void Dispose()
            {
                _context.UnregisterExceptionListener(this);
            }
        }
    }
}
