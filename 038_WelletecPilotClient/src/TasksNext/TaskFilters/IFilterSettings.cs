using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client.TasksNext.TaskFilters
{
    /// <summary>
    /// Gives the current person's editable item of a filters setting.
    /// </summary>
    public interface IFilterSettings
    {
        SettingsItem GetPersonalSettingsItem(ISettingsFeature2 feature);
    }
}
