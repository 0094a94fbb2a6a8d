using System;
using System.IO;

namespace Welletec.Pilot.LocalStorage
{
    /// <summary>
    /// End of a file load: the file's name, the error when the load failed, and a way to open the
    /// loaded content.
    /// </summary>
    public class FileLoadOperationCompletedEventArgs : EventArgs
    {
        private readonly Func<Stream> _getStream;

        public FileLoadOperationCompletedEventArgs(string fileName, Func<Stream> getStream, Exception error = null)
        {
            FileName = fileName;
            _getStream = getStream;
            Error = error;
        }

        public string FileName { get; }

        public Exception Error { get; }

        /// <summary>
        /// Opens a new stream over the loaded content; the caller disposes it.
        /// </summary>
        public Stream GetStream()
        {
            return _getStream();
        }
    }
}
