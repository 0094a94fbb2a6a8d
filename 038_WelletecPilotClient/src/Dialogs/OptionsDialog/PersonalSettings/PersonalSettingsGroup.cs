/*
 * Adapts one settings feature into a personal settings group, taking its key, name and editor from
 * the feature. Editing an item opens a modal dialog and, only if it is confirmed, sends the item's
 * value as a settings change for the current person.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings;
using Welletec.Pilot.Client.SettingsEditors;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Transport;
using System;
using Welletec.Pilot.Controls;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client.Dialogs.OptionsDialog.PersonalSettings
{
    class PersonalSettingsGroup : ISettingsGroup
    {
        private readonly IDialogService _dialogService;
        private readonly IProjectionsRepository _repository;
        private readonly ISettingsFeature2 _feature;

        public PersonalSettingsGroup(IDialogService dialogService, IProjectionsRepository repository, ISettingsFeature2 feature)
        {
            _dialogService = dialogService;
            _repository = repository;
            _feature = feature;
            Items = new ObservableCollection<SettingsItem>();
        }

        public FrameworkElement Editor => _feature.Editor;

        public string Key => _feature.Key;

        public string Name => _feature.Title;

        public IList<SettingsItem> Items { get; }

        /// <summary>
        /// Only a CommonTaskFiltersEditor is saved; any other editor type makes this a no-op. The
        /// dialog's submit command calls this before closing.
        /// </summary>
        public void ApplySettings()
        {
            var editor = Editor as CommonTaskFiltersEditor;
            editor?.SaveSettings();
        }

        public void EditSettingsItem(SettingsItem item)
        {
            var viewModel = new PersonalSettingsViewModel(this);
            // The provider must be set before ShowDialog so the feature's editor works on this
            // item's value. The value sent afterwards is read back from the same provider.
            _feature.SetValueProvider(item.Value);
            // A null or false dialog result, as on cancel or close, leaves the repository
            // untouched.
            if (!_dialogService.ShowDialog(viewModel).GetValueOrDefault())
                return;

            _repository.ChangeSettings(new DSettingsChange
            {
                Identity = Guid.NewGuid(),
                Key = Key,
                PersonId = _repository.CurrentPerson().Id,
                Value = item.Value.Value
            });
        }

        /// <summary>
        /// Accepts every value, unlike the task groupings group, which defers to its feature.
        /// </summary>
        public bool IsValid(string value)
        {
            return true;
        }
    }
}
