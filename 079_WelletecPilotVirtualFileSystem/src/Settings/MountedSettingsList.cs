/*
 * Binds GuidListSettings to fixed SystemSettingsKeys entries, giving GUID lists stored under those
 * keys through the supplied settings provider.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.VirtualFileSystem.Settings
{
    class MountedSettingsProvider : GuidListSettings
    {
        public MountedSettingsProvider(ISettingsProvider settingsProvider) : base(settingsProvider, SystemSettingsKeys.MountedItemsList)
        {
        }
    }

    /// <summary>
    /// Uses the same WorkfoldersList key as WorkfoldersProvider below, so both classes read and
    /// write one stored list.
    /// </summary>
    class MountedWorkFolderSettingsProvider : GuidListSettings
    {
        public MountedWorkFolderSettingsProvider(ISettingsProvider settingsProvider) : base(settingsProvider, SystemSettingsKeys.WorkfoldersList)
        {
        }
    }

    class WorkfoldersProvider : GuidListSettings
    {
        public WorkfoldersProvider(ISettingsProvider settingsProvider) : base(settingsProvider, SystemSettingsKeys.WorkfoldersList)
        {
        }
    }
}
