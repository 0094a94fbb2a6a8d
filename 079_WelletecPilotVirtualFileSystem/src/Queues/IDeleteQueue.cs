/*
 * Disposable queue that deletes items in a given DeleteMode and can try to restore a file by its
 * full path.
 */
using System;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;

namespace Welletec.Pilot.VirtualFileSystem.Queues
{
    public interface IDeleteQueue : IDisposable
    {
        void Delete(ProjectItem item, DeleteMode deleteMode);

        bool TryRestoreFile(string fullPath, out ProjectFile projectFile);
    }
}
