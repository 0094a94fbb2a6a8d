/*
 * Disposable queue that deletes project items, either by marking them deleted or by deleting their
 * content, and that can restore a file by full path.
 */
using System;
using Welletec.Pilot.Client.PilotStorage.VirtualFileSystem;

namespace Welletec.Pilot.Client.PilotStorage
{
    public interface IDeleteQueue : IDisposable
    {
        void Delete(ProjectItem item, DeleteMode deleteMode);
        bool TryRestoreFile(string fullPath, out ProjectFile projectFile);
    }

    public enum DeleteMode
    {
        MarkAsDeleted,
        DeleteContent
    }
}
