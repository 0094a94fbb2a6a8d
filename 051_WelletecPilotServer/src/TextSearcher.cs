/*
 * Forwards full-text indexing and search work to an external HTTP service through one background
 * worker thread. The Search* methods build a request closure and add it to a blocking queue, and
 * the worker thread started by the constructor takes the closures and runs them one at a time, in
 * order. Dispose queues a null sentinel, completes the queue and waits for the worker to finish. A
 * shared offline flag is set when a queued action fails, and once it is set every later Search*
 * call returns without queuing anything. Connect runs on the caller's thread and bypasses the
 * queue.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Core.Search;
using System.Net;
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json;
using log4net;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Упрощённая обёртка для работы с веб-сервисом полнотекстового индекса
    /// </summary>
    internal class TextSearcher : ITextSearcher, IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(TextSearcher));
        /// <summary>
        /// Work queue consumed only by _thread; a null entry is the stop sentinel.
        /// </summary>
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly string _fileArchiveFolder;
        private readonly string _databaseFolder;
        private readonly Thread _thread;
        private readonly Uri _uri;
        /// <summary>
        /// Set on the worker thread when an action throws. Once true, Search* methods return
        /// immediately and enqueue nothing; actions already queued still run.
        /// </summary>
        private bool _isForceOffline;

        public TextSearcher(string fileArchiveFolder, string databaseFolder, string apiurl)
        {
            if (fileArchiveFolder == null)
            {
                throw new ArgumentNullException(nameof(fileArchiveFolder));
            }

            if (databaseFolder == null)
            {
                throw new ArgumentNullException(nameof(databaseFolder));
            }

            if (string.IsNullOrEmpty(apiurl))
            {
                throw new ArgumentNullException(nameof(apiurl));
            }

            _fileArchiveFolder = fileArchiveFolder;
            // Index data lives in a ".textindex" subfolder of the database folder, and this path
            // is sent to the service as the Database parameter of every call.
            _databaseFolder = Path.Combine(databaseFolder, ".textindex");
            _uri = new Uri(apiurl);
            _isForceOffline = false;

            // A background thread does not keep the process alive if Dispose is never called.
            _thread = new Thread(Processing) { IsBackground = true, Name = GetType().Name };
            _thread.Start();
        }

        private void Processing()
        {
            while (true)
            {
                try
                {
                    // Blocks until an action is available.
                    var action = _queue.Take();

                    // кладем в очередь действий null при добавлении в конец, это признак остановки потока
                    if (action == null)
                    {
                        break;
                    }

                    action();
                }
                catch (InvalidOperationException) when (_queue.IsCompleted) // если выключаем пооцесс, закрывая очередь
                {
                    // Reached when Take throws because the queue has been completed and drained.
                    break;
                }
                catch (Exception e)
                {
                    // Any other failure, such as an HTTP or JSON error inside an action, switches
                    // the searcher offline. The loop keeps running, so the remaining queued
                    // actions are still executed.
                    _isForceOffline = true;
                    Logger.Info("Exception", e);
                }
            }
        }

        public void SearchAdd(DObject dObject, DFile file, int typeId)
        {
            // The filename and extension are computed on the caller's thread; the HTTP call runs
            // later on the worker.
            if (_isForceOffline) return;

            // создаем абсолютный путь к файлу в хранилище
            var filename = DirectoryHelper.GetFileArchivePath(file.Body.Id, _fileArchiveFolder);

            // определяем расширение
            var extension = Path.GetExtension(file.Name);

            // Files without an extension are never sent to the index.
            if (string.IsNullOrEmpty(extension))
            {
                return;
            }

            _queue.Add(() =>
            {
                var uriBuilder = new UriBuilder(_uri);
                // Setting Path replaces any path given in apiurl, so a configured base path is
                // ignored.
                uriBuilder.Path = "/api/v1";
                // Context holds the object's context GUIDs, each followed by ';'.
                var pairs = new NameValueCollection
                                {
                                { "Database", _databaseFolder },
                                { "ObjectId", dObject.Id.ToString() },
                                { "Filename", filename },
                                { "FileExt", extension },
                                { "TypeId", typeId.ToString() },
                                { "FileId", file.Body.Id.ToString() },
                                { "Context", GetStringFromList(dObject.Context, ';') }
                                };

                var response = Http.Post(uriBuilder.ToString(), pairs);
                // A reply of "-1" is logged as an unsupported extension; any other reply is logged
                // as a job id.
                if (response != "-1")
                {
                    Logger.InfoFormat(
                        $"[SearchAdd] jobId:{response}, " +
                        $"Database:{_databaseFolder}, " +
                        $"ObjectId:{dObject.Id}, " +
                        $"Filename:{filename}, " +
                        $"FileExt:{extension}, " +
                        $"TypeId:{typeId}, " +
                        $"FileId:{file.Body.Id}"
                    );
                }
                else
                {
                    Logger.InfoFormat($"[SearchAdd] File \"{extension}\" is not supported");
                }
                
            });
        }

        /// <summary>
        /// Builds the same request as SearchAdd but sends it as a PATCH instead of a POST.
        /// </summary>
        public void SearchUpdate(DObject dObject, DFile file, int typeId)
        {
            if (_isForceOffline) return;

            // создаем абсолютный путь к файлу в хранилище
            var filename = DirectoryHelper.GetFileArchivePath(file.Body.Id, _fileArchiveFolder);

            // определяем расширение
            var extension = Path.GetExtension(file.Name);

            if (string.IsNullOrEmpty(extension))
            {
                return;
            }

            _queue.Add(() =>
            {
                var uriBuilder = new UriBuilder(_uri);
                uriBuilder.Path = "/api/v1";
                var pairs = new NameValueCollection
                                {
                                { "Database", _databaseFolder },
                                { "ObjectId", dObject.Id.ToString() },
                                { "Filename", filename },
                                { "FileExt", extension },
                                { "TypeId", typeId.ToString() },
                                { "FileId", file.Body.Id.ToString() },
                                { "Context", GetStringFromList(dObject.Context, ';') }
                                };

                var response = Http.Patch(uriBuilder.ToString(), pairs);
                if (response != "-1")
                {
                    Logger.InfoFormat
                    (
                        $"[SearchAdd] jobId:{response}, " +
                        $"Database:{_databaseFolder}, " +
                        $"ObjectId:{dObject.Id}, " +
                        $"Filename:{filename}, " +
                        $"FileExt:{extension}, " +
                        $"TypeId:{typeId}, " +
                        $"FileId:{file.Body.Id}"
                    );
                }
                else
                {
                    Logger.InfoFormat($"[SearchAdd] File \"{extension}\" is not supported");
                }
                
            });
        }

        /// <summary>
        /// Only the database and object id are sent, as a DELETE. The reply is logged as a job id
        /// without checking for "-1".
        /// </summary>
        public void SearchRemove(Guid objectId)
        {
            if (_isForceOffline) return;

            _queue.Add(() =>
            {
                var uriBuilder = new UriBuilder(_uri);
                uriBuilder.Path = "/api/v1";
                var pairs = new NameValueCollection
                                {
                                { "Database", _databaseFolder },
                                { "ObjectId", objectId.ToString() }
                                };

                var response = Http.Delete(uriBuilder.ToString(), pairs);

                Logger.InfoFormat("[SearchRemove] jobId:{0}, Database:{1}, ObjectId:{2}",
                    response, _databaseFolder, objectId);
            });
        }

        public void SearchRequest(DSearchDefinition searchDefinition, int personId, ISearchResponseChannel response)
        {
            // While offline, the request is dropped silently and the channel receives no result at
            // all.
            if (_isForceOffline) return;

            _queue.Add(() =>
            {

                // The search string and database go in the query string of a GET to /api/search,
                // percent-encoded by ToQuery.
                var uriBuilder = new UriBuilder(_uri)
                {
                    Path = "/api/search",
                    Query = Http.ToQuery(new NameValueCollection
                                        {
                                        { "query", searchDefinition.Request.SearchString },
                                        { "database", _databaseFolder }
                                        })
                };

                Logger.InfoFormat("[SearchRequest] uri:{0}", uriBuilder);

                try
                {
                    var json = Http.Get(uriBuilder.ToString());
                    // If the channel is dead by the time the reply arrives, the result is
                    // discarded.
                    if (!response.IsDead)
                    {
                        var textResult = JsonConvert.DeserializeObject<TextSearchResult>(json);
                        // Found is converted lazily: each string is parsed to a Guid only when the
                        // result is enumerated.
                        response.UpdateSearchResult(new DSearchResult
                        {
                            SearchDefinitionId = searchDefinition.Id,
                            Found = textResult.Found.Select(s => new Guid(s)),
                            TotalResults = textResult.Total
                        });
                    }
                }
                catch (WebException web)
                {
                    // On a network failure the channel receives TotalResults -1, and then the
                    // searcher goes offline.
                    response.UpdateSearchResult(new DSearchResult
                    {
                        SearchDefinitionId = searchDefinition.Id,
                        TotalResults = -1
                    });

                    _isForceOffline = true;
                    Logger.Error("WebException: " + uriBuilder, web);
                }
            });
        }

        /// <summary>
        /// Synchronous check that joins the /api/status and /api/v1 replies with ';'. A failure
        /// throws to the caller instead of setting the offline flag.
        /// </summary>
        public string Connect()
        {
            var status = Http.Get(new UriBuilder(_uri) { Path = "/api/status" }.ToString());
            var ver = Http.Get(new UriBuilder(_uri) { Path = "/api/v1" }.ToString());

            var result = string.Format("{0};{1}", status, ver);
            Logger.InfoFormat("[Connect] {0}", result);

            return result;
        }

        /// <summary>
        /// Does nothing; the worker thread keeps running until Dispose.
        /// </summary>
        public void Disconnect()
        {

        }

        public void Dispose()
        {
            // The sentinel must be added before CompleteAdding, because Add throws once adding is
            // completed. Actions queued earlier still run before the worker stops.
            _queue.Add(null); // кладем в конец null, как знак для остановки
            _queue.CompleteAdding();

            // Blocks until the worker has finished every action queued before the sentinel,
            // including any pending HTTP calls.
            _thread.Join();
        }

        /// <summary>
        /// For example, two GUIDs a and b give "a;b;", and an empty list gives an empty string.
        /// </summary>
        private string GetStringFromList(IEnumerable<Guid> list, char separator)
        {
            var sb = new StringBuilder();
            foreach (var item in list)
            {
                sb.Append(item);
                sb.Append(separator);
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// With no parameterless constructor available, Json.NET builds this through the constructor,
    /// matching the total and found parameters to JSON properties by name.
    /// </summary>
    internal class TextSearchResult
    {
        public int Total { get; private set; }
        public IEnumerable<string> Found { get; private set; }

        public TextSearchResult(int total, string[] found)
        {
            Total = total;
            Found = found;
        }
    }
}
