/*
 * Sends indexing, removal, database and search commands to an external search service over a WCF
 * channel, one job at a time, in the order they are queued. Callers queue closures, and a single
 * background thread waits for work, connects when there is no link, runs the job at the head and
 * removes it only afterwards. A job that throws is dropped, and the link is marked down so that
 * the next job reconnects first. Search results come back through the callback interface and go to
 * the response registered under the person id. When the detector reports the service unavailable,
 * no thread runs and every job is discarded.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using PilotSearcher.API;
using System.ServiceModel;
using log4net;
using System.Threading;
using System.Linq;

namespace Welletec.Pilot.Server
{
    internal class DraftSearcherQueue : IDraftSearchCallback, IDraftSearcherQueue
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DraftSearcherQueue));
        /// <summary>
        /// Pause between reconnect attempts while a job waits at the head of the queue.
        /// </summary>
        const int MILLISECONDS_TIMEOUT = 5000;

        private IDraftSearch _proxy;
        private bool _isConnected;
        /// <summary>
        /// Fixed at construction. When set, Enqueue drops every job and the worker thread is never
        /// started.
        /// </summary>
        private readonly bool _isForceOffline;
        /// <summary>
        /// Volatile because Dispose sets it on another thread while the worker reads it.
        /// </summary>
        private volatile bool _isDisposing;

        /// <summary>
        /// Shared by callers and the worker. It is guarded by locking on itself, which is also the
        /// monitor that Peek waits on.
        /// </summary>
        private readonly Queue<Action> _actions = new Queue<Action>();
        private readonly Thread _thread;
        /// <summary>
        /// Responses waiting for search results, keyed by person id. A later request from the same
        /// person replaces the earlier entry.
        /// </summary>
        private readonly ConcurrentDictionary<int, IGeometrySearchResponse> _callbaks = new ConcurrentDictionary<int, IGeometrySearchResponse>();

        public DraftSearcherQueue(IServerDetector detector)
        {
            // A background thread does not keep the process alive at exit.
            _thread = new Thread(Processing) { IsBackground = true, Name = GetType().Name };
            _isForceOffline = !detector.IsServiceAvailable();
            if (!_isForceOffline)
            {
                _thread.Start();
            }
        }

        private void Processing()
        {
            var action = Peek();
            while (action != null)
            {
                if (!_isConnected)
                {
                    Connect();
                }

                if (!_isConnected)
                {
                    // With no link the same job is retried every five seconds until Connect
                    // succeeds, unless Dispose has been called.
                    if (_isDisposing)
                    {
                        break;
                    }
                    Thread.Sleep(MILLISECONDS_TIMEOUT);
                }
                else
                {
                    Execute(action);
                    action = Peek();
                }
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Blocks until a job exists and returns the head without removing it. A job that cannot
        /// run yet therefore stays first and is retried after reconnecting.
        /// </summary>
        private Action Peek()
        {
            lock (_actions)
            {
                while (_actions.Count == 0)
                {
                    Monitor.Wait(_actions);
                }
                return _actions.Peek();
            }
        }

        /// <summary>
        /// Every exception drops the job without a retry and marks the link down. Only unexpected
        /// kinds are logged, and communication failures pass silently.
        /// </summary>
        private void Execute(Action action)
        {
            try
            {
                action();
                Remove(action);
            }
            catch (EndpointNotFoundException)
            {
                Remove(action);
                _isConnected = false;
            }
            catch (CommunicationException)
            {
                Remove(action);
                _isConnected = false;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                Remove(action);
                _isConnected = false;
            }
        }

        /// <summary>
        /// Dequeues only when the head is the same delegate instance, so a stale action leaves the
        /// queue as it is. An empty queue is also left alone.
        /// </summary>
        public void Remove(Action action)
        {
            lock (_actions)
            {
                if (_actions.Count == 0)
                    return;
                if (_actions.Peek() == action)
                {
                    _actions.Dequeue();
                }
            }
        }

        /// <summary>
        /// The old channel is unhooked and aborted first, so its faults can no longer mark the new
        /// link down. Passing this makes the object the receiver of service callbacks. A null proxy
        /// returns without touching _isConnected, and an exception clears both the proxy and the
        /// flag.
        /// </summary>
        private void Connect()
        {
            try
            {
                var oldChannel = _proxy as IClientChannel;
                if (oldChannel != null)
                {
                    oldChannel.Faulted -= ChannelOnFaulted;
                    oldChannel.Abort();
                }
                _proxy = DraftSearchConnection.InitProxyInstance(this, DraftSearchConnection.GetUrl(BindingProtocol.NetTcp));
                if (_proxy == null)
                    return;

                _isConnected = true;
                var proxyChannel = _proxy as IClientChannel;
                if (proxyChannel != null)
                {
                    proxyChannel.Faulted += ChannelOnFaulted;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                _proxy = null;
                _isConnected = false;
            }
        }

        /// <summary>
        /// Marks the link down, so the worker reconnects before the next job.
        /// </summary>
        private void ChannelOnFaulted(object sender, EventArgs eventArgs)
        {
            _isConnected = false;
        }

        /// <summary>
        /// Pulse wakes the worker if it is waiting in Peek.
        /// </summary>
        private void Enqueue(Action action)
        {
            if (_isForceOffline)
            {
                return;
            }

            lock (_actions)
            {
                _actions.Enqueue(action);
                Monitor.Pulse(_actions);
            }
        }

        public void CreataDatabase(string databaseName, string databaseFolder)
        {
            // Creating the database and setting its path share one job, so both run in that order
            // on the same link.
            Enqueue(() =>
            {
                _proxy.SearchSet(databaseName, "CreateDatabase", databaseName);
                _proxy.SearchSet(databaseName, "Path", databaseFolder);
            });
        }

        public void SearchUpdate(string databaseId, Guid objectId, string filename, string fileExt)
        {
            Enqueue(() =>
            {
                _proxy.SearchUpdate(databaseId, objectId, filename, fileExt);
            });
        }

        public void SearchRemove(string databaseId, Guid objectId)
        {
            Enqueue(() =>
            {
                _proxy.SearchRemove(databaseId, objectId, string.Empty);
            });
        }

        /// <summary>
        /// The pattern is copied from the definition on the caller's thread, while the proxy call
        /// runs later on the worker.
        /// </summary>
        public void SearchRequest(string databaseId, DGeometrySearchDefinition searchDefinition, int personId, IGeometrySearchResponse response)
        {
            var pattern = new ISearchPattern
            {
                RaySegments = searchDefinition.SearchPattern,
                PageSize = searchDefinition.PageSize,
                AngularTolerance = searchDefinition.AngularTolerance,
                AllowRotate = searchDefinition.AllowRotate,
                PageIdx = searchDefinition.PageIndex
            };

            Enqueue(() =>
            {
                // A communication failure is reported to the caller as a result count of -1. The
                // job then ends normally, so Execute keeps the link marked up.
                try
                {
                    _proxy.SearchRequest(databaseId, personId, pattern);
                }
                catch (CommunicationException)
                {
                    SearchResults(personId, -1, new List<ISearchResult>());
                }
            });

            // Registered after queuing, under the person id that the service sends back with its
            // results.
            _callbaks[personId] = response;
        }

        public void RemoveDatabase(string databaseId)
        {
            Enqueue(() =>
            {
                _proxy.SearchSet(databaseId, "RemoveDatabase", string.Empty);
            });
        }

        public void DisconnectDatabase(string databaseId)
        {
            Enqueue(() =>
            {
                _proxy.SearchSet(databaseId, "DisconnectDatabase", string.Empty);
            });
        }

        /// <summary>
        /// Runs on the caller's thread, not the worker, and rebuilds the link even when one exists.
        /// The result joins version, queue, processing and searching with ';' in that order. It is
        /// null when no link is made or any call fails.
        /// </summary>
        public string Connect(string databaseId)
        {
            string info = null;
            try
            {
                Connect();
                if (_isConnected)
                {
                    var version = _proxy.SearchGet(databaseId, "Version");
                    var queue = _proxy.SearchGet(databaseId, "Queue");
                    var processing = _proxy.SearchGet(databaseId, "Processing");
                    var searching = _proxy.SearchGet(databaseId, "Searching");
                    info = $"{version};{queue};{processing};{searching}";
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
            return info;
        }

        public void IsAlive()
        {
        }

        /// <summary>
        /// Called by the service. Results for an unknown id are ignored. A count of -1 becomes a
        /// single item with Total -1. Otherwise each draft is mapped with Total set to the count,
        /// and because Select is lazy the mapping runs as the response enumerates it. The entry is
        /// then removed, so each request gets one answer.
        /// </summary>
        public void SearchResults(int id, int iNbNodes, IList<ISearchResult> iDrafts)
        {
            IGeometrySearchResponse callback;
            if (!_callbaks.TryGetValue(id, out callback))
            {
                return;
            }
            var result = iNbNodes != -1 ?
                         iDrafts.Select(draft => new DGeometrySearchResultInfo
                         {
                             ThumbName = GetThumbnailName(draft.ThumbName),
                             Thumbnail = draft.Thumbnail,
                             ObjectId = new Guid(draft.GUID),
                             Total = iNbNodes,
                             X = draft.X,
                             Y = draft.Y,
                             LeftUpX = draft.LeftUpX,
                             LeftUpY = draft.LeftUpY
                         }) :
                         new[] { new DGeometrySearchResultInfo { Total = iNbNodes } };
            callback.UpdateSearchResult(result);
            IGeometrySearchResponse removed;
            _callbaks.TryRemove(id, out removed);
        }

        /// <summary>
        /// Keeps only the file name part: "thumbs/a.png" gives "a.png".
        /// </summary>
        private string GetThumbnailName(string thumbname)
        {
            return System.IO.Path.GetFileName(thumbname);
        }

        public void Dispose()
        {
            // The null job queued here stops the worker once the jobs queued before it have run,
            // or at once if the link is down; Join then waits for that.
            _isDisposing = true;
            lock (_actions)
            {
                _actions.Enqueue(null);
                Monitor.Pulse(_actions);
            }
            // A thread that was never started, as when forced offline, is not joined.
            if (_thread.IsAlive)
            {
                _thread.Join();
            }
        }
    }
}
