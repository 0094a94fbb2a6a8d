/*
 * Applies the GUID list settings behaviour to the mounted items list key. All other behaviour is
 * inherited.
 */
using Welletec.Pilot.Common;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class MountedSettingsProvider : GuidListSettings
    {
        public MountedSettingsProvider(ISettingsProvider settingsProvider)
            : base(settingsProvider, SystemSettingsKeys.MountedItemsList)
        {
        }
    }
}
