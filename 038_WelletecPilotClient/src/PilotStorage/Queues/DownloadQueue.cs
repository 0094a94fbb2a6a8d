/*
 * Copies storage files on a background thread, either to a path on disk or just through the local
 * storage for a project file. Both Enqueue overloads add an Item to a blocking queue. For
 * project-file items, IsInDownloadQueue is set through the prioritized queue and is cleared again
 * in the worker's finally. The worker opens or creates the storage stream and reads it in chunks,
 * pausing on the prioritized queue around each read, and writes to the target file if there is
 * one. After a successful copy it posts OnCompleted at priority 4. Dispose stops the worker and
 * waits for it to finish.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.VirtualFileSystem.Queues
{
    internal class DownloadQueue : IDownloadQueue
    {
        private readonly int _bufferSize;
        private readonly BlockingCollection<Item> _queue = new BlockingCollection<Item>();
        private readonly IFileStorage _fileStorage;
        private readonly IPrioritizedQueue _prioritizedQueue;
        private readonly IExceptionListener _exceptionListener;

        private readonly Thread _thread;
        private bool _isStopped;

        public DownloadQueue(IFileStorage fileStorage, IPrioritizedQueue prioritizedQueue, IExceptionListener exceptionListener, IChunkSizeStrategy chunkSizeStrategy)
        {
            _fileStorage = fileStorage;
            _prioritizedQueue = prioritizedQueue;
            _exceptionListener = exceptionListener;
            // Each chunk read uses a buffer of this size.
            _bufferSize = chunkSizeStrategy.GetDownloadChunkSize();
            _thread = new Thread(Processing) {IsBackground = true, Name = GetType().Name};
            _thread.Start();
        }

        /// <summary>
        /// Counts only waiting items; the item being processed is already taken, so this can be
        /// true while a download runs.
        /// </summary>
        public bool IsEmpty => _queue.Count == 0;

        public void Enqueue(INFile file, string copyToPath, Action onCompleted)
        {
            // After Dispose the request is silently ignored, and onCompleted is never called.
            if (_queue.IsAddingCompleted)
            {
                return;
            }

            _queue.Add(new Item(file, copyToPath, onCompleted));
        }

        public void Enqueue(ProjectFile projectFile, INFile file, Action onCompleted)
        {
            if (_queue.IsAddingCompleted)
            {
                return;
            }

            var item = new Item(projectFile, file, onCompleted);
            SetIsInDownloadQueue(item, true);
            _queue.Add(item);
        }

        private void Processing()
        {
            // The loop ends once CompleteAdding has been called and the queue is drained.
            foreach (var item in _queue.GetConsumingEnumerable())
            {
                if (_isStopped)
                {
                    return;
                }

                FileStream newFile = null;
                try
                {
                    if (item.NewPath != null)
                    {
                        // OpenOrCreate followed by SetLength(0) truncates any existing target
                        // file, so old bytes past the new length can't remain.
                        newFile = new FileStream(item.NewPath, FileMode.OpenOrCreate);
                        newFile.SetLength(0);
                    }

                    using (var stream = CreateStream(item.File))
                    {
                        // A stream that is not full is read to the end in chunks, even when there
                        // is no target file to write to.
                        if (!stream.IsFull)
                        {
                            // Each read is preceded by a wait on the prioritized queue, so the
                            // reads are paced against the queue's other work.
                            WaitForIdle();
                            var buffer = new byte[_bufferSize];
                            stream.Seek(0, SeekOrigin.Begin);
                            int count;
                            do
                            {
                                if (_isStopped)
                                {
                                    // Stopping mid-file returns without OnCompleted, but the
                                    // finally still closes the target and clears the flag.
                                    return;
                                }
                                count = stream.Read(buffer, 0, buffer.Length);
                                WaitForIdle();
                                if (newFile != null)
                                {
                                    newFile.Write(buffer, 0, count);
                                    newFile.Flush();
                                }
                            } while (count > 0);
                        }
                        else
                        {
                            if (newFile != null)
                            {
                                stream.CopyTo(newFile);
                            }
                        }
                    }
                    // Reached only when the copy succeeds; errors skip the completion callback.
                    _prioritizedQueue.BeginInvoke(item.OnCompleted, 4);                  
                }
                catch (InvalidOperationException)
                {
                    // This exception ends the worker thread and stops all further downloads.
                    return;
                }
                catch (Exception e)
                {
                    _exceptionListener.HandleError(e);
                }
                finally
                {
                    newFile?.Dispose();
                    SetIsInDownloadQueue(item, false);
                }
            }
        }

        private void SetIsInDownloadQueue(Item item, bool value)
        {
            // Posted at priority 4 without waiting; items made for a disk path have no ProjectFile
            // and change nothing.
            _prioritizedQueue.BeginInvoke(() =>
            {
                if (item.ProjectFile != null)
                {
                    item.ProjectFile.IsInDownloadQueue = value;
                }
            }, 4);
        }

        private FileStorageStream CreateStream(INFile file)
        {
            if (file == null)
            {
                // A null file yields the empty stream, which makes the target file zero length.
                return FileStorageStream.Empty;
            }

            if (!_fileStorage.Exists(file.Id))
            {
                // A file missing from storage is created from its metadata; otherwise the existing
                // entry is opened.
                return _fileStorage.Create(file);
            }

            return _fileStorage.Open(file.Id);
        }

        private void WaitForIdle()
        {
            // Blocks this thread until the prioritized queue runs an empty action at priority 6.
            _prioritizedQueue.Invoke(() => { }, 6);
        }

        public void Dispose()
        {
            _isStopped = true;
            _queue.CompleteAdding();
            _thread.Join();
        }

        /// <summary>
        /// One constructor sets a target path and leaves ProjectFile null; the other sets
        /// ProjectFile and leaves NewPath null.
        /// </summary>
        private class Item
        {
            public Item(INFile file, string copyTo, Action onCompleted)
            {
                File = file;
                NewPath = copyTo;
                OnCompleted = onCompleted;
            }

            public Item(ProjectFile projectFile, INFile file, Action onCompleted)
            {
                ProjectFile = projectFile;
                File = file;
                OnCompleted = onCompleted;
            }

            public INFile File { get; private set; }
            public Action OnCompleted { get; private set; }
            public string NewPath { get; private set; }
            public ProjectFile ProjectFile { get; private set; }
        }        
    }
}
