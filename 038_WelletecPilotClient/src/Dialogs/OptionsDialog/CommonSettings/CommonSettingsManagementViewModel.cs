/*
 * Groups are built once in the constructor, and each keeps its own Items list, which LoadItems
 * refills from a common-settings map keyed by org unit id. Three paths lead to a reload of the
 * selected group: choosing a group, a group reporting a change through OnGroupSettingsChanged, and
 * a repository notification. Every reload clears SelectedItem, which disables edit and delete
 * until the user picks an item again. Delete sends a change with a null value for the item's org
 * unit, then reloads the group.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings.SettingsFeatures;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings
{
    /// <summary>
    /// The common settings window that DialogService.ShowCommonSettingsDialog opens: one group for
    /// each settings feature (the client's own and those extensions give), the selected group's
    /// items read from the repository's common settings (one for each org unit that holds a value
    /// under the group's key), and add, edit and delete of an item. Items are read again whenever
    /// the repository reports new settings, until the view model is disposed.
    /// </summary>
    public class CommonSettingsManagementViewModel : PropertyChangedBase, ISettingsGroupHolder, ISettingsItemManager,
        IListener<INSettings>, IDispatchingListener, IDisposable
    {
        private readonly IDialogService _dialogService;
        private readonly IProjectionsRepository _repository;
        private readonly DelegateCommand _addNewSettingsItemCommand;
        private readonly DelegateCommand _editSettingsItemCommand;
        private readonly DelegateCommand _deleteSettingsItemCommand;
        private SettingsGroup _selectedGroup;
        private SettingsItem _selectedItem;

        public CommonSettingsManagementViewModel(IDialogService dialogService, IContextWrapper context, IExtensionsService extensionsService)
        {
            _dialogService = dialogService;
            _repository = context.GetRepository();
            var features = DefaultSettingsFeatures.GetFeatures(context, dialogService)
                .Concat(extensionsService.GetService<ISettingsFeature2>());
            // Group order is the client's default features first, then the ones extensions
            // provide.
            Groups = features.Select(x => new SettingsGroup(dialogService, _repository, x, this)).ToList();

            // Add runs the selected group's own add command, so it is enabled only while a group
            // is selected; the SelectedGroup setter refreshes its state.
            _addNewSettingsItemCommand = new DelegateCommand(() => _selectedGroup.AddNewSettingsItemCommand.Execute(null), () => _selectedGroup != null);
            // Edit and delete need a selected item; since LoadItems sets SelectedItem to null,
            // both become disabled after every reload.
            _editSettingsItemCommand = new DelegateCommand(() => _selectedGroup.EditSettingsItem(_selectedItem), () => _selectedItem != null);
            _deleteSettingsItemCommand = new DelegateCommand(DeleteSettingsItem, () => _selectedItem != null);

            // From here Notify receives new settings until Dispose unsubscribes, which the common
            // settings window does when it closes.
            _repository.Subscribe(this);
        }

        public bool IsActive { get; set; }

        public IList<SettingsGroup> Groups { get; }

        public SettingsGroup SelectedGroup
        {
            get { return _selectedGroup; }
            set
            {
                _selectedGroup = value;
                NotifyOfPropertyChange(nameof(SelectedGroup));
                _addNewSettingsItemCommand.RaiseCanExecuteChanged();
                // Setting the group to null leaves the previous group's items untouched; only a
                // non-null group is read from the repository.
                if (value != null)
                    LoadItems(value, _repository.GetCommonSettings().CommonSettings);
            }
        }

        public SettingsItem SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                NotifyOfPropertyChange(nameof(SelectedItem));
                _editSettingsItemCommand.RaiseCanExecuteChanged();
                _deleteSettingsItemCommand.RaiseCanExecuteChanged();
            }
        }

        public ICommand AddNewSettingsItemCommand => _addNewSettingsItemCommand;

        public ICommand EditSettingsItemCommand => _editSettingsItemCommand;

        public ICommand DeleteSettingsItemCommand => _deleteSettingsItemCommand;

        public IContextThreadDispatcher Dispatcher => _dialogService.UiThreadDispatcher;

        public void OnGroupSettingsChanged(ISettingsGroup group)
        {
            // Reference comparison: a change reported by any other group is ignored, since items
            // are loaded only for the selected group.
            if (group == _selectedGroup)
                LoadItems(_selectedGroup, _repository.GetCommonSettings().CommonSettings);
        }

        public void Notify(IEnumerable<INSettings> e)
        {
            // Only the last entry of the batch is read; with no group selected, nothing is loaded.
            var settings = e.LastOrDefault();
            if (settings != null && _selectedGroup != null)
                LoadItems(_selectedGroup, settings.CommonSettings);
        }

        public void Dispose()
        {
            _repository.Unsubscribe(this);
        }

        /// <summary>
        /// A null value, which is how a cleared item is sent, is no item.
        /// </summary>
        private void LoadItems(SettingsGroup group, IReadOnlyDictionary<int, INSettingsCollection> commonSettings)
        {
            // The list is rebuilt from scratch, so an org unit that no longer holds the key drops
            // out. Example: units 5 and 9 present, only 9 holding the key, gives one item owned by
            // 9.
            group.Items.Clear();
            foreach (var orgUnitSettings in commonSettings)
            {
                if (!orgUnitSettings.Value.Values.TryGetValue(group.Key, out var value) || value == null)
                    continue;

                // An org unit that is not found still yields an item, keeping its id with a null
                // title.
                var orgUnit = _repository.GetOrganisationUnit(orgUnitSettings.Key);
                var owner = new SettingsItemOwner(SettingsItemOwnerKind.OrgUnit, orgUnitSettings.Key, orgUnit?.Title);
                group.Items.Add(new SettingsItem(group, owner, new SettingsValue { Value = value }));
            }
            SelectedItem = null;
        }

        private void DeleteSettingsItem()
        {
            // A null value marks the deletion, and LoadItems skips null values, so the item
            // vanishes once the repository's settings reflect it; each change gets a fresh
            // identity.
            _repository.ChangeSettings(new DSettingsChange
            {
                Identity = Guid.NewGuid(),
                Key = _selectedGroup.Key,
                OrgUnitId = _selectedItem.Owner.Id,
                Value = null
            });
            // Reloads at once from the repository's current common settings.
            OnGroupSettingsChanged(_selectedGroup);
        }
    }
}
