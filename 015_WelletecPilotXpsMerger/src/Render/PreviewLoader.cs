/*
 * Renders previews one at a time in the background. Add queues files, and a single consumer loop
 * started in the constructor takes them in order. For each file it awaits the renderer with a temp
 * directory created for this loader. RemoveFile flags a still-queued file so the loop skips it.
 * Dispose cancels the loop, then in the background waits for it to end and deletes the temp
 * directory.
 */
namespace Welletec.Pilot.XpsMerger.Render
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Welletec.Pilot.Core;
    using Welletec.Pilot.XpsMerger.ViewModels;
    using Welletec.Pilot.XpsRender.Merger;
    using log4net;

    public class PreviewLoader : IPreviewLoader
    {
        private readonly IPreviewRender _renderer;
        private readonly ILog _logger;
        private readonly string _tempPath;
        private readonly CancellationTokenSource _cancelationTokenSource;
        /// <summary>
        /// Shared by callers of Add and RemoveFile and by the consumer loop.
        /// </summary>
        private readonly BlockingCollection<FileInfoItem> _queue = new BlockingCollection<FileInfoItem>();
        private readonly Task _mainTask;

        public PreviewLoader(IPreviewRender renderer, ILog logger)
        {
            if (renderer == null)
                throw new ArgumentNullException(nameof(renderer));
            if (logger == null)
                throw new ArgumentNullException(nameof(logger));

            _renderer = renderer;
            _logger = logger;
            _cancelationTokenSource = new CancellationTokenSource();
            _tempPath = FileSaver.CreateTempPath();
            _mainTask = Task.Run(Processing);
        }

        public void Add(FileInfo fileInfo)
        {
            if (!_queue.IsAddingCompleted)
            {
                _queue.Add(new FileInfoItem(fileInfo));
            }
        }

        public void RemoveFile(FileInfo fileInfo)
        {
            if (fileInfo == null)
            {
                return;
            }
            // Enumerating the collection inspects pending items without taking them. Only a file
            // not yet picked up can be cancelled, and only its first queued entry is flagged.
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
                // Blocks a pool thread until an item arrives or the token is cancelled, which
                // throws OperationCanceledException.
                foreach (var item in _queue.GetConsumingEnumerable(_cancelationTokenSource.Token))
                {
                    try
                    {
                        if (item.IsCanceled)
                        {
                            continue;
                        }
                        // The token is not passed to the renderer, so a render in progress
                        // finishes before cancellation is seen. Render failures are logged and the
                        // loop moves on to the next item.
                        await _renderer.RenderAsync(item.Info, _tempPath);
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e);
                    }
                }
            }
            catch(OperationCanceledException)
            {
                _logger.Info("Preview loader cancel operation");
                // Closes the queue to new items and releases it once the loop has been cancelled.
                _queue.CompleteAdding();
                _queue.Dispose();
            }
        }

        public void Dispose()
        {
            // Returns at once. Waiting for the loop and deleting the temp directory run on a
            // separate task, so the caller is not blocked.
            _cancelationTokenSource.Cancel();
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
