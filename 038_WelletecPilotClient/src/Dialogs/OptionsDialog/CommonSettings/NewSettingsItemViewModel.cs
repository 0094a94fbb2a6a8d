using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings
{
    /// <summary>
    /// The add/edit window of one common settings item: the org unit it is set for (picked from
    /// the organisation structure) and its value, edited by the group's editor (the feature is given
    /// Value before the window shows). Save applies the editor, checks the value with the group and
    /// closes with true; the group then sends the change.
    /// </summary>
    public class NewSettingsItemViewModel : PropertyChangedBase
    {
        private readonly IDialogService _dialogService;
        private readonly IProjectionsRepository _repository;
        private readonly DelegateCommand _selectOwnerCommand;
        private readonly DelegateCommand _saveCommand;
        private SettingsItemOwner _owner;

        public NewSettingsItemViewModel(IDialogService dialogService, IProjectionsRepository repository, SettingsGroup group)
            : this(dialogService, repository, group, null, new SettingsValue())
        {
        }

        public NewSettingsItemViewModel(IDialogService dialogService, IProjectionsRepository repository, SettingsGroup group, SettingsItemOwner owner, SettingsValue value)
        {
            _dialogService = dialogService;
            _repository = repository;
            Group = group;
            Value = value;
            _owner = owner;
            Title = owner == null ? Resources.NewSettingsItemDialogTitle : Resources.EditSettingsItemDialogTitle;
            _selectOwnerCommand = new DelegateCommand(SelectOwner);
            _saveCommand = new DelegateCommand(Save, () => _owner != null);
        }

        public string Title { get; }

        public SettingsGroup Group { get; }

        public SettingsValue Value { get; }

        public SettingsItemOwner Owner
        {
            get => _owner;
            private set
            {
                _owner = value;
                NotifyOfPropertyChange(nameof(Owner));
                _saveCommand.RaiseCanExecuteChanged();
            }
        }

        public ICommand SelectOwnerCommand => _selectOwnerCommand;

        public ICommand SaveCommand => _saveCommand;

        /// <summary>
        /// One org unit; a cancelled picker leaves the owner as it was.
        /// </summary>
        private void SelectOwner()
        {
            var options = new PositionDialogOption(Title, Resources.SelectString, false);
            var ids = _dialogService.ShowOrganisationUnitsPickerDialog(_repository, options)?.ToList();
            if (ids == null || ids.Count == 0)
                return;
            var orgUnit = _repository.GetOrganisationUnit(ids[0]);
            if (orgUnit != null)
                Owner = new SettingsItemOwner(SettingsItemOwnerKind.OrgUnit, orgUnit.Id, orgUnit.Title);
        }

        /// <summary>
        /// A value the feature refuses (false, or its PilotException with the reason) keeps the
        /// window open.
        /// </summary>
        private void Save()
        {
            Group.ApplySettings();
            try
            {
                if (!Group.IsValid(Value.Value))
                    return;
            }
            catch (PilotException e)
            {
                _dialogService.ShowError(e.Message, Title);
                return;
            }
            CloseView(true);
        }
    }
}
