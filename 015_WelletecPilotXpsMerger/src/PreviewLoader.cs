/*
 * Runs one background consumer that takes files from a blocking queue in the order they were added
 * and renders each into a temp directory created at construction. RemoveFile does not take items
 * out of the queue; it marks a queued item as canceled, and the consumer then skips it. Dispose
 * cancels the token, which ends the consuming loop. A separate task then waits for that loop
 * before deleting the temp directory.
 */
namespace Welletec.Pilot.XpsMerger
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Welletec.Pilot.XpsRender.Merger;
    using Welletec.Pilot.Core;
    using log4net;

    public class PreviewLoader : IPreviewLoader, IDisposable
    {
        private readonly IPreviewRender _renderer;
        private readonly ILog _logger;
        private readonly BlockingCollection<FileInfoItem> _queue = new BlockingCollection<FileInfoItem>();
        private readonly string _tempPath;
        private readonly CancellationTokenSource _cancelationTokenSource;
        private readonly Task _mainTask;

        public PreviewLoader(IPreviewRender renderer, ILog logger)
        {
            if (renderer == null) throw new ArgumentNullException("renderer");
            if (logger == null) throw new ArgumentNullException("logger");
            
            _renderer = renderer;
            _logger = logger;
            _cancelationTokenSource = new CancellationTokenSource();
            _tempPath = FileSaver.CreateTempPath();

            // The consumer starts as soon as the object is built and blocks until the first Add.
            _mainTask = Task.Run(() => Processing());
        }

        public void Add(FileInfo fileInfo)
        {
            // Adding completes only in the cancellation path, so files added after Dispose are
            // dropped silently.
            if (_queue.IsAddingCompleted) return;
            _queue.Add(new FileInfoItem(fileInfo));
        }

        public void RemoveFile(FileInfo fileInfo)
        {
            if (fileInfo == null)
            {
                return;
            }

            // Enumerating the collection gives a snapshot without removing anything. A file the
            // consumer has already taken is not found, so rendering that has started is not
            // interrupted.
            var item = _queue.FirstOrDefault(x => Equals(x.Info, fileInfo));
            if (item == null)
            {
                return;
            }
            item.IsCanceled = true;
        }

        private async Task Processing()
        {
            try
            {
                // Blocks while the queue is empty and throws OperationCanceledException once the
                // token is canceled.
                foreach (var fileInfoItem in _queue.GetConsumingEnumerable(_cancelationTokenSource.Token))
                {
                    try
                    {
                        if (fileInfoItem.IsCanceled)
                        {
                            continue;
                        }

                        await _renderer.RenderAsync(fileInfoItem.Info, _tempPath);
                    }
                    catch (Exception e)
                    {
                        // Errors are caught per item, so one failed render does not stop the
                        // queue.
                        _logger.Error(e);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                _logger.Info("Preview loader cancel operation");
                _queue.CompleteAdding();
                _queue.Dispose();
            }
        }

        public void Dispose()
        {
            _cancelationTokenSource.Cancel();
            // Dispose returns at once; waiting for the consumer and deleting the files happen in
            // the background.
            Task.Factory.StartNew(() =>
            {
                _mainTask.Wait();
                RemoveTempFiles();
            });
        }

        private void RemoveTempFiles()
        {
            try
            {
                DirectoryHelper.DeleteDirectory(_tempPath);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        private class FileInfoItem
        {
            public FileInfoItem(FileInfo info)
            {
                Info = info;
            }

            public FileInfo Info { get; }
            public bool IsCanceled { get; set; }
        }
    }
}
