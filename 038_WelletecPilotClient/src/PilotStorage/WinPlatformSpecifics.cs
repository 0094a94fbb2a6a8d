/*
 * Implements IPlatformSpecifics by constructing concrete types. Each call returns a fresh
 * RecycleBinFile built from the given notifier and settings, or a fresh ThumbnailProvider for the
 * given storage info; nothing is cached between calls.
 */
using Welletec.Pilot.Client.PilotStorage.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using Welletec.Pilot.VirtualFileSystem.Settings;
using Welletec.Pilot.VirtualFileSystem.Utils;
using ProjectItem = Welletec.Pilot.VirtualFileSystem.ProjectItems.ProjectItem;

namespace Welletec.Pilot.Client.PilotStorage
{
    public class WinPlatformSpecifics : IPlatformSpecifics
    {
        public ProjectItem CreateRecycleBin(IProjectItemStateChangedNotifier itemStateChangedNotifier, IStorageSettings settings)
        {
            return new RecycleBinFile(itemStateChangedNotifier, settings);
        }

        public IThumbnailProvider CreateThumbnailProvider(IPilotStorageInfo pilotStorageInfo)
        {
            return new ThumbnailProvider(pilotStorageInfo);
        }
    }
}
