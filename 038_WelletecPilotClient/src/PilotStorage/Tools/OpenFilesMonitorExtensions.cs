/*
 * Replaces the monitor entry for an opened project item with a ProjectFileWrapper. The wrapper
 * gets the same open sequence and access, so the handle stays registered. A zero handle leaves the
 * monitor unchanged.
 */
using Welletec.Pilot.Client.PilotStorage.VirtualFileSystem;

namespace Welletec.Pilot.Client.PilotStorage.Tools
{
    internal static class OpenFilesMonitorExtensions
    {
        public static void ReplaceWithWrapper(this OpenedFilesMonitor monitor, ProjectItem projectFile, IFileItem fileItem, IProjectItemStateChangedNotifier stateChangedNotifier, IStorageSettings settings)
        {
            var handle = projectFile.Handle;
            if (handle == 0)
            {
                return;
            }

            var wrapper = new ProjectFileWrapper(projectFile, fileItem, stateChangedNotifier, settings);
            wrapper.OpenSequence = projectFile.OpenSequence;
            wrapper.DemandAccess(projectFile.OpenAccess);

            // The entry is removed and then added again under the same handle, now pointing at the
            // wrapper.
            monitor.RemoveOpenedFile(handle);
            monitor.AddOpenedFile(handle, wrapper);
        }
    }
}
