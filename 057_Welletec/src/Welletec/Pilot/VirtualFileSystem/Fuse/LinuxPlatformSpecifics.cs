/*
 * Linux hooks that provide neither a recycle bin item nor a thumbnail provider.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using Welletec.Pilot.VirtualFileSystem.Settings;
using Welletec.Pilot.VirtualFileSystem.Utils;

namespace Welletec.Pilot.VirtualFileSystem.Fuse
{
    public class LinuxPlatformSpecifics : IPlatformSpecifics
    {
        /// <summary>
        /// Returns null whatever the arguments, so callers must cope with having no recycle bin.
        /// </summary>
        public ProjectItem CreateRecycleBin(IProjectItemStateChangedNotifier itemStateChangedNotifier, IStorageSettings settings, IContextThreadDispatcher dispatcher)
        {
            return null;
        }

        /// <summary>
        /// Returns null whatever the argument, so no thumbnail provider exists on this platform.
        /// </summary>
        public IThumbnailProvider CreateThumbnailProvider(IPilotStorageInfo pilotStorageInfo)
        {
            return null;
        }
    }
}
