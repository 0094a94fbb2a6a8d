/*
 * Carries the result of a file wait to event handlers: a success flag, the resulting stream and
 * any exception, all fixed at construction.
 */
namespace Welletec.Pilot.Client.Controls
{
    using System;
    using System.IO;

    public class FileWaiterEventArgs : EventArgs
    {
        public FileWaiterEventArgs(bool success, Stream stream, Exception exception)
        {
            this.Success = success;
            this.Stream = stream;
            this.Exception = exception;
        }
        public bool Success { get; }

        public Stream Stream { get; }

        public Exception Exception { get; }
    }
}
