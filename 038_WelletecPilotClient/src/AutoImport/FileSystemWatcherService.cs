/*
 * Watches one directory without subdirectories and forwards creations, changes and renames as a
 * single Changed event. Setting a path waits on a background task until the directory exists,
 * creating it when possible, and then enables the watcher. Any watcher error rebuilds the watcher
 * and reapplies the stored path. Deliveries are serialized by a lock, and exceptions thrown by
 * subscribers are rethrown on the UI thread.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Welletec.Pilot.Client.AutoImport
{
    internal class FileSystemWatcherService : IFileSystemWatcherService
    {
        private readonly TimeSpan _waitPeriod = TimeSpan.FromSeconds(1);
        private readonly object _locker = new object();
        private FileSystemWatcher _watcher;
        private string _path;

        public event EventHandler<FileSystemEventArgs> Changed;

        public FileSystemWatcherService() : this(null)
        {
        }

        public FileSystemWatcherService(string path)
        {
            InitializeWatcher();

            if (!string.IsNullOrEmpty(path))
            {
                SetPath(path);
            }
        }

        public void SetPath(string path)
        {
            _path = path;
            // Runs in the background because OnPathSet blocks, retrying every second, until the
            // directory exists.
            System.Threading.Tasks.Task.Factory.StartNew(() => OnPathSet(path));
        }

        private void InitializeWatcher()
        {
            if (_watcher != null)
            {
                _watcher.Dispose();
                _watcher = null;
            }
            _watcher = new FileSystemWatcher { IncludeSubdirectories = false };
            // Non-empty only when rebuilding after an error. This blocks that rebuild until the
            // directory exists.
            if (!string.IsNullOrEmpty(_path))
                OnPathSet(_path);

            _watcher.Created += (o, e) => OnChanged(e);
            _watcher.Changed += (o, e) => OnChanged(e);
            _watcher.Renamed += (o, e) => OnChanged(e);
            _watcher.Error += (o, e) =>
            {
                // After a buffer overflow, individual changes are lost, so subscribers receive
                // Changed with null event data.
                if (e.GetException() is InternalBufferOverflowException)
                {
                    OnChanged(null);
                }
                System.Threading.Tasks.Task.Factory.StartNew(InitializeWatcher);
            };
        }

        private void OnPathSet(string path)
        {
            WaitForDirectoryAvailable();
            _watcher.Path = path;
            _watcher.EnableRaisingEvents = true;
        }

        private void WaitForDirectoryAvailable()
        {
            // Reads _path rather than OnPathSet's argument, so it always waits on the most
            // recently set path.
            while (!Directory.Exists(_path))
            {
                try
                {
                    // A failed create is swallowed and retried after one second.
                    Directory.CreateDirectory(_path);
                    break;
                }
                catch
                {
                }

                Thread.Sleep(_waitPeriod);
            }
        }

        private void OnChanged(FileSystemEventArgs fileSystemEventArgs)
        {
            lock (_locker)
            {
                try
                {
                    if (fileSystemEventArgs != null && fileSystemEventArgs.ChangeType == WatcherChangeTypes.Created)
                    {
                        var triesCount = 0;
                        // For a created file there are seven checks 100 ms apart, about 600 ms in
                        // all. If the file still does not exist, the event is dropped.
                        while (!File.Exists(fileSystemEventArgs.FullPath))
                        {
                            if (triesCount > 5)
                            {
                                return;
                            }
                            triesCount++;
                            Thread.Sleep(100);
                        }
                    }
                    Changed?.Invoke(this, fileSystemEventArgs);
                }
                catch (Exception e)
                {
                    // Sends the exception to the UI thread at Send priority, where
                    // ExceptionHandler rethrows it inside a TargetInvocationException. Invoke
                    // blocks this thread meanwhile.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Send, new Action<Exception>(ExceptionHandler), e);
                }
            }
        }

        private void ExceptionHandler(Exception e)
        {
            throw new TargetInvocationException(e);
        }
    }
}
