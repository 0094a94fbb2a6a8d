/*
 * Disposable queue that downloads a file either to a copy path or into a project file, with a
 * completion callback for each request.
 */
using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;

namespace Welletec.Pilot.VirtualFileSystem.Queues
{
    public interface IDownloadQueue : IDisposable
    {
        bool IsEmpty { get; }

        void Enqueue(INFile file, string copyToPath, Action onCompleted);

        void Enqueue(ProjectFile projectFile, INFile file, Action onCompleted);
    }
}
