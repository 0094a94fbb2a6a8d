/*
 * Builds the current person's settings item for a task-groupings feature, with the stored value
 * loaded when one exists. EditPersonalGroupings opens the editor on this item. The code matches
 * the filter settings builder, except that the group is a task-groupings personal settings group,
 * whose Key selects the stored value.
 */
using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings;
using Welletec.Pilot.Client.Dialogs.OptionsDialog.PersonalSettings.TaskGroupingsPersonalSettings;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client.TasksNext.TaskGroupings
{
    public class TaskGroupingSettings : ITaskGroupingSettings
    {
        private readonly IDialogService _dialogService;
        private readonly IContextWrapper _context;

        public TaskGroupingSettings(IDialogService dialogService, IContextWrapper context)
        {
            _dialogService = dialogService;
            _context = context;
        }

        public SettingsItem GetPersonalSettingsItem(ISettingsFeature2 feature)
        {
            var settingsGroup = new TaskGroupingsPersonalSettingsGroup(_dialogService,
                _context.GetRepository(), feature);

            var settings = _context.GetRepository().GetPersonalSettings();
            var currentPerson = _context.GetRepository().CurrentPerson();
            var owner = new SettingsItemOwner(SettingsItemOwnerKind.Person, currentPerson.Id, currentPerson.DisplayName);

            var settingsValue = new SettingsValue();
            var result = new SettingsItem(settingsGroup, owner, settingsValue);
            // The item joins its group before the lookup, so the group can edit it even when
            // nothing is stored yet.
            settingsGroup.Items.Add(result);

            // Stored values are keyed first by person id and then by the group's Key. A miss at
            // either level returns the item with an empty value.
            if (!settings.PersonalSettings.TryGetValue(currentPerson.Id, out var userSettings)) 
                return result;

            if (!userSettings.Values.TryGetValue(settingsGroup.Key, out var val)) 
                return result;

            settingsValue.Value = val;

            return result;
        }
    }
}
