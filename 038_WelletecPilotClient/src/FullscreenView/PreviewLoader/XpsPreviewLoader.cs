/*
 * Produces thumbnail files for document nodes and reports them through RenderCompleted. A request
 * first checks the file cache. On a miss it builds a cold download task that DownloadQueue runs
 * serially, and the task's continuation hands the downloaded stream to the shared
 * RenderBackgroundQueue, which renders to the cached path and raises the event with that path.
 * Failure and cancellation raise the event with a null path. Clear cancels pending work through
 * the shared token source and drops the download queue.
 */
using System;
using System.IO;
using System.Linq;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.FullscreenView;
using Welletec.Pilot.Client.Xps.MultiSelect;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.Converters;
using Welletec.Pilot.ClientCore;
using System.Threading.Tasks;
using System.Threading;

namespace Welletec.Pilot.Client.FullscreenView.PreviewLoader
{
    /// <summary>
    /// Pairs a cold download task with the key id and the timestamp ticks it was built for.
    /// </summary>
    public class RenderTask<T>
    {
        public RenderTask(Task<T> task, Guid id, long date)
        {
            Task = task;
            Id = id;
            Date = date;
        }

        public Task<T> Task { get; }
        public Guid Id { get; }
        public long Date { get; }

        /// <summary>
        /// Compares by key and ticks only; GetHashCode combines the same two values.
        /// </summary>
        protected bool Equals(RenderTask<T> other)
        {
            return Id.Equals(other.Id) && Date == other.Date;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((397 ^ Id.GetHashCode()) * 397) ^ Date.GetHashCode();
            }
        }
    }

    public class XpsPreviewLoader
    {
        public event EventHandler<PreviewObjectArgs> RenderCompleted
        {
            add => _renderCompleted.Add(value);
            remove => _renderCompleted.Remove(value);
        }

        private readonly FastSmartWeakEventThreadSafe<EventHandler<PreviewObjectArgs>> _renderCompleted = new FastSmartWeakEventThreadSafe<EventHandler<PreviewObjectArgs>>();

        /// <summary>
        /// Replaced on each Clear. Tasks capture the token that is current when they are created,
        /// so a cancel affects only work queued before that Clear.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();

        private readonly IProjectionsRepository _repository;
        private readonly IXpsPartDownloader _xpsDownloader;
        private readonly IXpsPreviewRenderer _renderer;
        private readonly IXpsPreviewFileProvider _fileProvider;

        /// <summary>
        /// Created lazily on the first cache miss and reset to null by Clear.
        /// </summary>
        private DownloadQueue _downloadQueue;

        public XpsPreviewLoader(IProjectionsRepository repository,  
                                IXpsPartDownloader xpsDownloader, 
                                IXpsPreviewRenderer renderer, 
                                IXpsPreviewFileProvider fileProvider)
        {
            _repository = repository;
            _xpsDownloader = xpsDownloader;
            _renderer = renderer;
            _fileProvider = fileProvider;
        }

        public void EnqueueRender(IObjectNodeViewModel objectNodeView)
        {
            // A shortcut is resolved to its real node for the data, but its own id stays the cache
            // key. Each shortcut therefore gets its own preview file and its own event id.
            var isShortcut = objectNodeView is PreviewShortcutNodeViewModel;
            var shortcutId = objectNodeView.Id;

            if (isShortcut)
                objectNodeView = ((PreviewShortcutNodeViewModel)objectNodeView).RealNodeViewModel;

            var currentObject = new DocumentObject(_repository.GetObject(objectNodeView.Id), true);

            Guid key = isShortcut ? shortcutId : currentObject.Id;
            
            // Uses the creation time of the last entry in PreviousFileSnapshots when any exist,
            // otherwise the object's own creation time. A new snapshot therefore gives a new file
            // name.
            DateTime changeDate = currentObject.Created;

            if (currentObject.PreviousFileSnapshots.Count > 0)
                changeDate = currentObject.PreviousFileSnapshots.Last().Created;

            EnqueueRender(currentObject, key, changeDate);
        }

        public void EnqueueRender(IDocumentObject currentObject, Guid id, DateTime created)
        {
            // On a cache hit the event is raised synchronously on the caller's thread and nothing
            // is queued.
            if (_fileProvider.IsPreviewExist(id, created))
            {
                _renderCompleted.Raise(this, new PreviewObjectArgs(id, _fileProvider.GetPreviewPathForObject(id, created)));
                return;
            }

            if(_downloadQueue == null)
                _downloadQueue = new DownloadQueue();

            var downloadTask = CreateDownloadTask(currentObject, id, created);
            _downloadQueue.Enqueue(downloadTask);
        }

        public RenderTask<Stream> CreateDownloadTask(IDocumentObject currentObject, Guid id, DateTime created)
        {
            var token = _cts.Token;
            // The task is created but not started; DownloadQueue starts it. Passing the token lets
            // Clear cancel it before it runs.
            var downloadTask = new Task<Stream>(() =>
            {
                try
                {
                    if (token.IsCancellationRequested)
                    {
                        _renderCompleted.Raise(this, new PreviewObjectArgs(currentObject.Id, null));
                        return null;
                    }
                    
                    // The downloader returns a function rather than a stream. The function is
                    // invoked only if no cancel has arrived meanwhile, and a null function gives a
                    // null result.
                    var getStreamFunc = _xpsDownloader.DownloadXpsOrPdfBody(currentObject.Files);

                    return !token.IsCancellationRequested && getStreamFunc != null
                        ? getStreamFunc()
                        : null;
                }
                catch (System.Exception)
                {
                    _renderCompleted.Raise(this, new PreviewObjectArgs(currentObject.Id, null));
                    return null;
                }
            }, token);
                        
            // The continuation has no token, so it also runs after cancellation and reports a null
            // path in that case.
            downloadTask.ContinueWith(r =>
            {
                if (r != null && !r.IsCanceled && r.Result != null && !token.IsCancellationRequested)
                {
                    // Another request for the same key may have written the file during this
                    // download, so the cache is checked again before rendering.
                    if (_fileProvider.IsPreviewExist(id, created))
                    {
                        _renderCompleted.Raise(this, new PreviewObjectArgs(currentObject.Id, _fileProvider.GetPreviewPathForObject(id, created)));
                        return;
                    }

                    RenderBackgroundQueue.GetInstance.Enqueue(() => Render(r.Result, id, created), token);
                }
                else
                    _renderCompleted.Raise(this, new PreviewObjectArgs(currentObject.Id, null));
                
            });
            
            return new RenderTask<Stream>(downloadTask, id, created.Ticks);
        }

        public void Clear()
        {
            // Cancels before replacing the source, so that tasks already holding the old token see
            // it as canceled.
            _cts.Cancel();
            _cts = new CancellationTokenSource();

            _downloadQueue?.Dispose();
            _downloadQueue = null;
        }

        /// <summary>
        /// Runs on the render queue thread. The stream is disposed in every case, and an exception
        /// thrown while rendering skips the event.
        /// </summary>
        private void Render(Stream currentXpsBody, Guid id, DateTime created)
        {
            try
            {
                var pathToBitmap = _fileProvider.GetPreviewPathForObject(id, created);
                _renderer.RenderAndSaveToPath(currentXpsBody, pathToBitmap);
                _renderCompleted.Raise(this, new PreviewObjectArgs(id, pathToBitmap));
            }
            finally
            {
                currentXpsBody.Dispose();
            }
        }

    }
}
