using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client.TasksNext.TaskGroupings
{
    /// <summary>
    /// Gives the current person's editable item of the task groupings setting.
    /// </summary>
    public interface ITaskGroupingSettings
    {
        SettingsItem GetPersonalSettingsItem(ISettingsFeature2 feature);
    }
}
