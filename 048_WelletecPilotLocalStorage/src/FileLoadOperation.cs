/*
 * Fills a file's missing ranges through a FileStorageStream, in chunks whose size the strategy
 * chooses at each step. It raises Progress after every chunk and Completed once at the end. A
 * started flag lets only the first Start or Processing call run Load, and State moves from
 * Unstarted to Running, then to Completed, Cancelled or CompletedWithError. Errors never escape
 * Load: they are caught and handed to subscribers inside the completion arguments, whose content
 * factory rethrows them.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api;
using log4net;

namespace Welletec.Pilot.LocalStorage
{
    /// <summary>
    /// Loads a file into the local file storage chunk by chunk (a chunk already held locally is
    /// skipped), reporting progress, and ends with Completed: the content then opens from the local
    /// storage. Start loads on a worker, Processing on the caller's thread. A chunk that fails for
    /// a broken connection is tried again, up to the retry count; any other error, or Cancel, ends
    /// the load.
    /// </summary>
    public class FileLoadOperation : IFileLoadOperation
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(FileLoadOperation));

        private readonly INFile _file;
        private readonly IFileStorage _fileStorage;
        private readonly ISyncListener _syncListener;
        private readonly IChunkSizeStrategy _chunkSizeStrategy;
        private readonly int _retryCount;
        /// <summary>
        /// Volatile, so a Cancel from another thread is seen by the loading thread at its next
        /// chunk or retry check.
        /// </summary>
        private volatile bool _cancelled;
        /// <summary>
        /// Zero until the first Start or Processing, then 1 for good; it is swapped atomically so
        /// two racing callers cannot both load.
        /// </summary>
        private int _started;

        public FileLoadOperation(INFile file, IFileStorage fileStorage, ISyncListener syncListener, IChunkSizeStrategy chunkSizeStrategy, int retryCount)
        {
            _file = file ?? throw new ArgumentNullException(nameof(file));
            _fileStorage = fileStorage ?? throw new ArgumentNullException(nameof(fileStorage));
            _syncListener = syncListener;
            _chunkSizeStrategy = chunkSizeStrategy ?? throw new ArgumentNullException(nameof(chunkSizeStrategy));
            _retryCount = retryCount;
        }

        public event EventHandler<FileLoadOperationCompletedEventArgs> Completed;
        public event EventHandler<FileOperationProgressEventArgs> Progress;

        public FileLoadOperationState State { get; private set; } = FileLoadOperationState.Unstarted;

        public bool IsCompletedSuccessfully() => State == FileLoadOperationState.Completed;

        public void Start()
        {
            // A second call from either entry point returns silently, without waiting for or
            // reporting the load already running.
            if (Interlocked.Exchange(ref _started, 1) == 1)
                return;
            State = FileLoadOperationState.Running;
            Task.Run(Load);
        }

        public void Processing()
        {
            if (Interlocked.Exchange(ref _started, 1) == 1)
                return;
            State = FileLoadOperationState.Running;
            Load();
        }

        public void Cancel()
        {
            _cancelled = true;
        }

        private void Load()
        {
            Exception error = null;
            try
            {
                using (var stream = _fileStorage.OpenOrCreate(_file))
                {
                    var size = stream.Length;
                    var position = 0L;
                    // Starts empty and only ever grows to the largest chunk requested so far, so
                    // chunks already held locally allocate nothing.
                    var buffer = new byte[0];
                    while (position < size)
                    {
                        if (_cancelled)
                            throw new OperationCanceledException($"Loading of {_file.Name} was cancelled");

                        // Clamped to at least 1 so the loop always advances, and to the bytes
                        // left. For a 10-byte file and a strategy answer of 4, the reads are 4, 4,
                        // then 2. The strategy is asked again for each chunk, so sizes may change
                        // during a load.
                        var count = (int)Math.Min(Math.Max(_chunkSizeStrategy.GetDownloadChunkSize(), 1), size - position);
                        if (!stream.HasRange(position, count))
                        {
                            if (buffer.Length < count)
                                buffer = new byte[count];
                            ReadChunk(stream, buffer, position, count);
                        }
                        // Position advances and Progress fires for skipped chunks too, so progress
                        // reaches size of size even when everything was already local.
                        position += count;
                        Progress?.Invoke(this, new FileOperationProgressEventArgs(position, size));
                    }
                }
            }
            catch (Exception e)
            {
                error = e;
            }

            if (error == null)
            {
                State = FileLoadOperationState.Completed;
                // The content is opened lazily by file id, after the loading stream has been
                // disposed.
                Completed?.Invoke(this, new FileLoadOperationCompletedEventArgs(_file.Name, () => _fileStorage.Open(_file.Id)));
                return;
            }

            Logger.Info($"Loading of {_file.Name} ({_file.Id}) ended: {error.Message}");
            // A cancel seen between chunks throws OperationCanceledException and ends as
            // Cancelled; any other exception ends as CompletedWithError.
            State = error is OperationCanceledException ? FileLoadOperationState.Cancelled : FileLoadOperationState.CompletedWithError;
            // On failure the content factory rethrows the stored error, so a subscriber that
            // ignores the error argument still meets it on opening.
            Completed?.Invoke(this, new FileLoadOperationCompletedEventArgs(_file.Name, () => throw error, error));
        }

        private void ReadChunk(FileStorageStream stream, byte[] buffer, long position, int count)
        {
            // With a retry count of 2 a chunk gets up to three attempts, one straight after
            // another, and each attempt resets Position to the chunk start.
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    stream.Position = position;
                    var read = 0;
                    while (read < count)
                    {
                        var n = stream.Read(buffer, read, count - read);
                        if (n == 0)
                            break;
                        read += n;
                    }
                    return;
                }
                catch (Exception e) when (e.ReconnectCouldHelp() && attempt < _retryCount && !_cancelled)
                {
                    Logger.Info($"Loading of {_file.Name} at {position} failed, trying again: {e.Message}");
                }
            }
        }

        public void Dispose()
        {
            // Only requests cancellation. A running load stops at its next check and still raises
            // Completed.
            Cancel();
        }
    }
}
