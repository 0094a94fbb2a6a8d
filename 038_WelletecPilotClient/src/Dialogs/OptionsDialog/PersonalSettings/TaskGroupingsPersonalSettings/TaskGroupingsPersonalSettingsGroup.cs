/*
 * Personal settings group for task groupings that takes key, name and editor from its feature.
 * When an item is edited it shows the groupings dialog and, on confirmation, sends the item's
 * value as a settings change for the current person.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings;
using Welletec.Pilot.Client.SettingsEditors.CommonTaskGroupings;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Transport;
using Welletec.Pilot.Controls;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client.Dialogs.OptionsDialog.PersonalSettings.TaskGroupingsPersonalSettings
{
    class TaskGroupingsPersonalSettingsGroup : ISettingsGroup
    {
        private readonly IDialogService _dialogService;
        private readonly IProjectionsRepository _repository;
        private readonly ISettingsFeature2 _feature;

        public TaskGroupingsPersonalSettingsGroup(IDialogService dialogService, IProjectionsRepository repository, ISettingsFeature2 feature)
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

        public void ApplySettings()
        {
            // Only a CommonTaskGroupingsEditor is saved; any other editor type makes this do
            // nothing.
            var editor = Editor as CommonTaskGroupingsEditor;
            editor?.SaveSettings();
        }

        public void EditSettingsItem(SettingsItem item)
        {
            var viewModel = new TaskGroupingsPersonalSettingsViewModel(this);
            // The provider is set first so the feature's editor works on this item's value, which
            // is read back from item.Value after the dialog closes.
            _feature.SetValueProvider(item.Value);
            if (!_dialogService.ShowDialog(viewModel).GetValueOrDefault())
                return;

            // Each change gets a new Guid identity, so repeated edits of the same key are sent as
            // separate changes.
            _repository.ChangeSettings(new DSettingsChange
            {
                Identity = Guid.NewGuid(),
                Key = Key,
                PersonId = _repository.CurrentPerson().Id,
                Value = item.Value.Value
            });
        }

        public bool IsValid(string value)
        {
            // Validation is delegated to the feature; the base SettingsFeature accepts every
            // value.
            return _feature.IsValid(value);
        }
    }
}
