/*
 * Disposable download queue contract. One overload copies an INFile to a path, the other ties the
 * INFile to a ProjectFile, and both take a completion callback.
 */
using System;
using Welletec.Pilot.Client.PilotStorage.VirtualFileSystem;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.PilotStorage.Queues
{
    public interface IDownloadQueue : IDisposable
    {
        /// <summary>
        /// Lets callers check whether any download is still queued.
        /// </summary>
        bool IsEmpty { get; }

        void Enqueue(INFile file, string copyToPath, Action onCompleted);

        void Enqueue(ProjectFile projectFile, INFile file, Action onCompleted);
    }
}
