/*
 * Defines two GuidListSettings subclasses that differ only in the settings key they pass to the
 * base, one for mounted items and one for the work-folder list.
 */
using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings.SettingsFeatures;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.PilotStorage.VirtualFileSystem
{
    class MountedSettingsProvider : GuidListSettings
    {
        public MountedSettingsProvider(ISettingsProvider settingsProvider)
            : base(settingsProvider, DefaultSettingsFeatures.MountedItemsKey)
        {
        }
    }
    
    class MountedWorkFolderSettingsProvider : GuidListSettings
    {
        public MountedWorkFolderSettingsProvider(ISettingsProvider settingsProvider)
            : base(settingsProvider, DefaultSettingsFeatures.WorkfoldersListKey)
        {
        }
    }
}
