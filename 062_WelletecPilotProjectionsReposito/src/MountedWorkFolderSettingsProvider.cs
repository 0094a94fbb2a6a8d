/*
 * Applies the GUID list settings behaviour to the work folders list key. All other behaviour is
 * inherited.
 */
using Welletec.Pilot.Common;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class MountedWorkFolderSettingsProvider : GuidListSettings
    {
        public MountedWorkFolderSettingsProvider(ISettingsProvider settingsProvider)
            : base(settingsProvider, SystemSettingsKeys.WorkfoldersList)
        {
        }
    }
}
