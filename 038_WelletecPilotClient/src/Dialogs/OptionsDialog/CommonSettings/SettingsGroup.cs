/*
 * Presents one settings feature as a group in the options dialog. It takes its key, title, editor
 * and validation from the feature, and lets the user add or edit per-owner values through a
 * standalone NewSettingsItemViewModel dialog. Each dialog works on a value that is first handed to
 * the feature with SetValueProvider. Only when the dialog closes confirmed is a DSettingsChange
 * sent to the repository and the holder told that the group changed. At most one such dialog is
 * kept open: a second request either reuses or replaces the open window after asking the user.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.VisualElements.Tools;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Client.SettingsEditors;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings
{
    public class SettingsGroup : PropertyChangedBase, ISettingsGroup
    {
        private readonly IDialogService _dialogService;
        private readonly IProjectionsRepository _repository;
        private readonly ISettingsFeature2 _feature;
        private readonly ISettingsGroupHolder _settingsGroupHolder;
        /// <summary>
        /// Created once in the constructor with its caption, and exposed to the view as
        /// AddNewSettingsItemCommand.
        /// </summary>
        private readonly DelegateCommand _addNewSettingsItemCommand;

        public SettingsGroup(IDialogService dialogService, IProjectionsRepository repository, ISettingsFeature2 feature, ISettingsGroupHolder settingsGroupHolder)
        {
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _feature = feature ?? throw new ArgumentNullException(nameof(feature));
            _settingsGroupHolder = settingsGroupHolder ?? throw new ArgumentNullException(nameof(settingsGroupHolder));

            Name = _feature.Title;
            Key = _feature.Key;
            _addNewSettingsItemCommand = new DelegateCommand(AddNewSettingsItem) { Caption = Resources.AddSettingsItem };

            Items = new ObservableCollection<SettingsItem>();
        }

        public string Key { get; }

        public string Name { get; }

        public FrameworkElement Editor => _feature.Editor;

        public ICommand AddNewSettingsItemCommand => _addNewSettingsItemCommand;

        public IList<SettingsItem> Items { get; }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Only a CommonTaskFiltersEditor has anything saved here; any other editor from the
        /// feature is left as is.
        /// </summary>
        public void ApplySettings()
        {
            if (Editor is CommonTaskFiltersEditor commonTaskFilterseditor)
            {
                commonTaskFilterseditor.SaveSettings();
            }
        }

        private void AddNewSettingsItem()
        {
            // Looks for any open standalone window showing a NewSettingsItemViewModel, whichever
            // group it belongs to.
            var existingWindow = _dialogService.GetStandaloneWindow(x => x.Content != null && x.Content.GetType() == typeof(NewSettingsItemViewModel));
            if (existingWindow != null)
            {
                var dlgRes = MessageBox.Show(Properties.Resources.OpenNewEditSettingsWindowString,
                                             Properties.Resources.EditSettingsItemDialogTitle, MessageBoxButton.YesNo);
                // Yes closes the open dialog and goes on to open a new one; No brings the open one
                // to the front and opens nothing.
                if (dlgRes == MessageBoxResult.Yes)
                {
                    existingWindow.Close();
                }
                else
                {
                    existingWindow.Activate();
                    return;
                }
            }
            var model = new NewSettingsItemViewModel(_dialogService, _repository, this);
            // The feature is given the new model's value before the dialog is shown, so both work
            // on the same SettingsValue object.
            _feature.SetValueProvider(model.Value);
            _dialogService.ShowStandaloneDialog(model, null, () =>
            {
                // Any close other than a confirmed one leaves the repository untouched.
                if (model.CloseResult != true)
                    return;
                // Each change gets a fresh Identity and is keyed by the group's Key and the chosen
                // owner's Id.
                _repository.ChangeSettings(new DSettingsChange
                {
                    Identity = Guid.NewGuid(),
                    Key = Key,
                    OrgUnitId = model.Owner.Id,
                    Value = model.Value.Value
                });

                _settingsGroupHolder.OnGroupSettingsChanged(this);
            });
        }

        public void EditSettingsItem(SettingsItem itemToEdit)
        {
            var existingWindow = _dialogService.GetStandaloneWindow(x => x.Content != null && x.Content.GetType() == typeof(NewSettingsItemViewModel));
            if (existingWindow != null)
            {
                var existingModel = existingWindow.DataContext as NewSettingsItemViewModel;
                // The same group name and an owner equal by Kind and Id mean the open dialog
                // already edits this item, so it is just activated.
                if (existingModel != null
                    && existingModel.Group.Name.Equals(itemToEdit.SettingsGroup.Name)
                    && existingModel.Owner.Equals(itemToEdit.Owner))
                {
                    existingWindow.Activate();
                    return;
                }

                var dlgRes = MessageBox.Show(Properties.Resources.OpenNewEditSettingsWindowString,
                                             Properties.Resources.EditSettingsItemDialogTitle, MessageBoxButton.YesNo);
                if (dlgRes == MessageBoxResult.Yes)
                {
                    existingWindow.Close();
                }
                else
                {
                    existingWindow.Activate();
                    return;
                }
            }
            // The dialog edits a clone, so a cancelled edit leaves the item's own SettingsValue
            // unchanged.
            var valueClone = itemToEdit.Value.Clone();
            _feature.SetValueProvider(valueClone);
            var model = new NewSettingsItemViewModel(_dialogService, _repository, this, itemToEdit.Owner, valueClone);
            _dialogService.ShowStandaloneDialog(model, null, () =>
            {
                if (model.CloseResult != true)
                    return;

                // When the owner was changed in the dialog, the old owner's setting is first
                // written as null and the holder is notified, then the value is written for the
                // new owner. With an unchanged owner only the second write happens.
                if (!Equals(itemToEdit.Owner, model.Owner))
                {
                    _repository.ChangeSettings(new DSettingsChange()
                    {
                        Identity = Guid.NewGuid(),
                        Key = Key,
                        OrgUnitId = itemToEdit.Owner.Id,
                        Value = null
                    });

                    _settingsGroupHolder.OnGroupSettingsChanged(this);
                }
                _repository.ChangeSettings(new DSettingsChange()
                {
                    Identity = Guid.NewGuid(),
                    Key = Key,
                    OrgUnitId = model.Owner.Id,
                    Value = model.Value.Value
                });
                _settingsGroupHolder.OnGroupSettingsChanged(this);
            });
        }

        public bool IsValid(string value)
        {
            return _feature.IsValid(value);
        }
    }
}
