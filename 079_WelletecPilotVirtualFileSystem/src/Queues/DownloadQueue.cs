using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;

namespace Welletec.Pilot.VirtualFileSystem.Queues
{
    /// <summary>
    /// Loads file bodies from the server into the local file storage on a worker, one at a time,
    /// chunk by chunk as the storage's strategy sizes them; a body may be copied to a path as well.
    /// </summary>
    public class DownloadQueue : IDownloadQueue
    {
        private readonly IFileStorage _fileStorage;

        private readonly IPrioritizedQueue _prioritizedQueue;

        private readonly IExceptionListener _exceptionListener;

        private readonly IChunkSizeStrategy _chunkSizeStrategy;

        private readonly BlockingCollection<(INFile File, string CopyToPath, Action OnCompleted)> _queue =
            new BlockingCollection<(INFile, string, Action)>();

        private int _pending;

        public DownloadQueue(IFileStorage fileStorage, IPrioritizedQueue prioritizedQueue, IExceptionListener exceptionListener,
            IChunkSizeStrategy chunkSizeStrategy)
        {
            _fileStorage = fileStorage;
            _prioritizedQueue = prioritizedQueue;
            _exceptionListener = exceptionListener;
            _chunkSizeStrategy = chunkSizeStrategy;
            new Thread(Processing) { IsBackground = true, Name = GetType().Name }.Start();
        }

        public bool IsEmpty => _pending == 0;

        public void Enqueue(INFile file, string copyToPath, Action onCompleted)
        {
            Interlocked.Increment(ref _pending);
            _queue.Add((file, copyToPath, onCompleted));
        }

        public void Enqueue(ProjectFile projectFile, INFile file, Action onCompleted)
        {
            Enqueue(file, null, onCompleted);
        }

        private void Processing()
        {
            foreach (var (file, copyToPath, onCompleted) in _queue.GetConsumingEnumerable())
            {
                try
                {
                    Load(file, copyToPath);
                    if (onCompleted != null)
                        _prioritizedQueue.BeginInvoke(onCompleted, VirtualDriveQueuePriority.NOTIFICATION_PRIORITY);
                }
                catch (Exception e)
                {
                    _exceptionListener.HandleError(e);
                }
                finally
                {
                    Interlocked.Decrement(ref _pending);
                }
            }
        }

        /// <summary>
        /// Reading the revision through fills what the storage lacks from the server.
        /// </summary>
        private void Load(INFile file, string copyToPath)
        {
            using (var stream = _fileStorage.Exists(file.Id) ? _fileStorage.Open(file.Id) : _fileStorage.Create(file))
            using (var copy = copyToPath == null ? null : File.Create(copyToPath))
            {
                var buffer = new byte[Math.Max(_chunkSizeStrategy.GetDownloadChunkSize(), 4096)];
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    copy?.Write(buffer, 0, read);
            }
            _fileStorage.SetIsFull(file.Id, true);
        }

        public void Dispose()
        {
            _queue.CompleteAdding();
        }
    }
}
