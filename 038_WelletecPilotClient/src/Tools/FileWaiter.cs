/*
 * Polls on a background task until a file can be opened for reading or a timeout runs out, then
 * reports the outcome through WaitingIsCompleted. On success the event carries the opened stream,
 * which is left open for the handler to dispose. The event is raised on the background thread, not
 * on the caller's thread.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.Client.Tools
{
    public class FileWaiterEventArgs : EventArgs
    {
        public FileWaiterEventArgs(bool success, Stream stream, Exception exception)
        {
            Success = success;
            Stream = stream;
            Exception = exception;
        }

        public bool Success { get; }
        public Stream Stream { get; }
        public Exception Exception { get; }
    }

    public class FileWaiter
    {
        private readonly string _filePath;
        private readonly double _requestedPeriod;

        public event EventHandler<FileWaiterEventArgs> WaitingIsCompleted;

        public FileWaiter(string filePath)
        {
            _filePath = filePath;
            _requestedPeriod = 50;
        }

        /// <summary>
        /// timeOut is in milliseconds; zero or negative skips the loop, so the event reports
        /// failure with a null stream.
        /// </summary>
        public void WaitForFile(int timeOut)
        {
            Task.Factory.StartNew(() =>
            {
                var delay = TimeSpan.FromMilliseconds(_requestedPeriod);

                var sw = Stopwatch.StartNew();
                var isReadSuccess = false;
                Stream testStream = null;

                while (sw.ElapsedMilliseconds < timeOut)
                {
                    try
                    {
                        testStream = File.Open(_filePath, FileMode.Open, FileAccess.Read);
                        isReadSuccess = true;
                    }
                    catch (Exception)
                    {
                        // Any exception counts as "not ready yet": wait 50 ms and retry, so a 1000
                        // ms timeout allows at most about 20 attempts.
                        Thread.Sleep(delay);
                        continue;
                    }
                    break;
                }

                WaitingIsCompleted?.Invoke(this, new FileWaiterEventArgs(isReadSuccess, testStream, null));
            });
        }
    }
}
