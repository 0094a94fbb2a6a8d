/*
 * Contract for a disposable queue that takes CleanOperationItem objects, reports State and a file
 * total, and notifies one subscribed listener.
 */
using System;

namespace Welletec.Pilot.ClientCore
{
    public interface ILocalCacheCleanQueue : IDisposable
    {
        void Enqueue(CleanOperationItem item);
        void Stop();
        CleanState State { get; }
        int CurrentProcessingFilesTotal { get; }
        void Subscribe(IProgressListener localCacheCleanerViewModel);
    }
}
