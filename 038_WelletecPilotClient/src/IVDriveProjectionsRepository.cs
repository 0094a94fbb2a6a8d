/*
 * Projections repository that also loads state data and exposes two GUID-list settings, one for
 * mounted items and one for work folders.
 */
using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings.SettingsFeatures;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client
{
    public interface IVDriveProjectionsRepository : IProjectionsRepository, IStateDataLoader
    {
        IGuidListSettings MountedItems { get; }
        IGuidListSettings Workfolders { get; }
    }
}
