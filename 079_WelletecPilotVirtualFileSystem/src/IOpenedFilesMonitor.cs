/*
 * Tracks files opened on the virtual drive. Readers get the current names and a change event,
 * while the controller keeps ProjectItems keyed by a numeric open id and can find an unused id.
 */
using System;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;

namespace Welletec.Pilot.VirtualFileSystem
{
    public interface IOpenedFilesMonitor
    {
        event EventHandler OpenedFileNamesChanged;

        string[] GetOpenedFileNames();
    }

    public interface IOpenedFilesMonitorController : IOpenedFilesMonitor
    {
        ProjectItem this[long id] { get; }

        void AddOpenedFile(long id, ProjectItem projectItem);

        void RemoveOpenedFile(long id);

        bool ContainsKey(long openId);

        long FindFreeId();
        void Clear();
    }
}
