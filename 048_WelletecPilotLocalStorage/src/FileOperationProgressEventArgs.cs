using System;

namespace Welletec.Pilot.LocalStorage
{
    /// <summary>
    /// Progress of a file transfer: bytes done out of the total.
    /// </summary>
    public class FileOperationProgressEventArgs : EventArgs
    {
        public FileOperationProgressEventArgs(long completed, long total)
        {
            Completed = completed;
            Total = total;
        }

        public long Completed { get; }

        public long Total { get; }
    }
}
