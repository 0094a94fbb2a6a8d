/*
 * Supplies the Windows implementations of the platform hooks: a new RecycleBinFile item and a
 * ThumbnailProvider. Each call returns a fresh object built from the arguments it is given.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using Welletec.Pilot.VirtualFileSystem.Settings;
using Welletec.Pilot.VirtualFileSystem.Utils;

namespace Welletec.Pilot.VirtualFileSystem.Pfm
{
    public class WinPlatformSpecifics : IPlatformSpecifics
    {
        public ProjectItem CreateRecycleBin(
            IProjectItemStateChangedNotifier itemStateChangedNotifier,
            IStorageSettings settings,
            IContextThreadDispatcher storageDispatcher)
        {
            return new RecycleBinFile(itemStateChangedNotifier, settings, storageDispatcher);
        }

        public IThumbnailProvider CreateThumbnailProvider(IPilotStorageInfo pilotStorageInfo)
        {
            return new ThumbnailProvider(pilotStorageInfo);
        }
    }
}
