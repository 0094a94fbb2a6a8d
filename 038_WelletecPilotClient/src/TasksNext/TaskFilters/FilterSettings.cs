/*
 * Builds a settings item for the current person's personal settings for a given feature, with that
 * person's stored value already loaded when one exists. The group, the owner and an empty value
 * are created and linked first. The stored value is copied in afterwards, only when one is found.
 */
using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings;
using Welletec.Pilot.Client.Dialogs.OptionsDialog.PersonalSettings;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client.TasksNext.TaskFilters
{
    public class FilterSettings : IFilterSettings
    {
        private readonly IDialogService _dialogService;
        private readonly IContextWrapper _context;

        public FilterSettings(IDialogService dialogService, IContextWrapper context)
        {
            _dialogService = dialogService;
            _context = context;
        }

        /// <summary>
        /// The item is added to its group's Items before any lookup, so it is attached even when
        /// nothing is stored.
        /// </summary>
        public SettingsItem GetPersonalSettingsItem(ISettingsFeature2 feature)
        {
            var settingsGroup = new PersonalSettingsGroup(_dialogService,
                _context.GetRepository(), feature);

            var settings = _context.GetRepository().GetPersonalSettings();
            var currentPerson = _context.GetRepository().CurrentPerson();
            var owner = new SettingsItemOwner(SettingsItemOwnerKind.Person, currentPerson.Id, currentPerson.DisplayName);

            var settingsValue = new SettingsValue();
            var result = new SettingsItem(settingsGroup, owner, settingsValue);
            settingsGroup.Items.Add(result);

            // The lookup goes first by person id and then by the group's Key. A miss at either
            // level returns the item with its value left empty.
            if (!settings.PersonalSettings.TryGetValue(currentPerson.Id, out var userSettings)) 
                return result;

            if (!userSettings.Values.TryGetValue(settingsGroup.Key, out var val)) 
                return result;

            settingsValue.Value = val;

            return result;
        }
    }
}
