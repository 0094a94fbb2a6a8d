/*
 * Base view model for one settings section, holding edit-mode state, the last author and change
 * date, and the section's commands. Subclasses override the virtual hooks; the base save, cancel
 * and go-to-edit-mode only switch edit mode through SwitchEditMode, which re-queries the reset,
 * save and cancel commands. Saving is enabled only while the Errors dictionary is empty, and
 * OnErrorsChanged must be called after it changes so the save button updates. Dispose cancels and
 * releases the token source shared with subclasses.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Input;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.SettingsData;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme.Tools;
using Welletec.Prism.Commands;
using IValidationErrorsHandler = Welletec.Pilot.VisualElements.Tools.IValidationErrorsHandler;

namespace Welletec.Pilot.BimViewer.Manager.SettingsTabView
{
    public class SettingsPartViewModel : PropertyChangedBase, IValidationErrorsHandler
    {
        /// <summary>
        /// Cancelled and disposed in Dispose; reading its Token after that throws
        /// ObjectDisposedException.
        /// </summary>
        protected readonly CancellationTokenSource _cancellationTokenSource;
        protected readonly IObjectsRepository _objectsRepository;

        private readonly DelegateCommand _clearCommand;
        private readonly DelegateCommand _resetCommand;
        private readonly DelegateCommand _saveCommand;
        private readonly DelegateCommand _cancelCommand;
        protected readonly DelegateCommand _goToEditModeCommand;
        private bool _isEditMode;
        private bool _hasEditRights;
        private bool _showResetButton;
        private DateTime _changed;
        private string _author;

        public SettingsPartViewModel(IObjectsRepository objectsRepository)
        {
            _objectsRepository = objectsRepository;
            _clearCommand = new DelegateCommand(ClearSettings);
            // By default, reset is executable only in edit mode, save only with no validation
            // errors, and entering edit mode only with edit rights; clear and cancel have no
            // CanExecute check.
            _resetCommand = new DelegateCommand(ResetSettings, CanReset);
            _saveCommand = new DelegateCommand(SaveSettings, CanSaveSettings);
            _cancelCommand = new DelegateCommand(Cancel);
            _goToEditModeCommand = new DelegateCommand(GoToEditMode, CanEdit);
            _cancellationTokenSource = new CancellationTokenSource();
            Errors = new Dictionary<object, System.Collections.Generic.IList<string>>();
        }

        public ICommand ClearCommand
        {
            get { return _clearCommand; }
        }

        public ICommand ResetCommand
        {
            get { return _resetCommand; }
        }

        public ICommand SaveCommand
        {
            get { return _saveCommand; }
        }

        public ICommand CancelCommand
        {
            get { return _cancelCommand; }
        }

        public ICommand GoToEditModeCommand
        {
            get { return _goToEditModeCommand; }
        }

        public string GroupHeaderText
        {
            get; set;
        }

        public bool ShowGroupHeader
        {
            get
            {
                // True whenever header text is set; SettingsViewModel sets it on the first tab and
                // on the first section of each converter group.
                return !string.IsNullOrEmpty(GroupHeaderText);
            }
        }

        public bool ShowSeparator
        {
            get; set;
        }

        public bool IsEditMode
        {
            get
            {
                return _isEditMode;
            }
            set
            {
                _isEditMode = value;
                NotifyOfPropertyChange(nameof(IsEditMode));
            }
        }

        public bool HasEditRights
        {
            get
            {
                return _hasEditRights;
            }
            set
            {
                _hasEditRights = value;
                NotifyOfPropertyChange(nameof(HasEditRights));
                // CanEdit reads this flag, so the go-to-edit-mode command must be re-queried
                // whenever edit rights change.
                _goToEditModeCommand.RaiseCanExecuteChanged();
            }
        }

        public bool ShowResetButton
        {
            get
            {
                return _showResetButton;
            }
            set
            {
                _showResetButton = value;
                NotifyOfPropertyChange(nameof(ShowResetButton));
            }
        }

        public DateTime Changed
        {
            get
            {
                return _changed;
            }
            set
            {
                _changed = value;
                NotifyOfPropertyChange(nameof(Changed));

            }
        }

        public string Author
        {
            get
            {
                return _author;
            }
            set
            {
                _author = value;
                NotifyOfPropertyChange(nameof(Author));
            }
        }

        public virtual void OnActivated()
        {
        }

        protected virtual void ClearSettings()
        {
        }

        protected virtual void ResetSettings()
        {
        }

        /// <summary>
        /// Overrides can change when reset is allowed; the base ties it to IsEditMode, which is why
        /// SwitchEditMode re-queries the reset command.
        /// </summary>
        protected virtual bool CanReset()
        {
            return IsEditMode;
        }

        protected virtual void SaveSettings()
        {
            SwitchEditMode(false);
        }

        private bool CanSaveSettings()
        {
            return Errors.Count == 0;
        }

        protected virtual void Cancel()
        {
            SwitchEditMode(false);
        }

        protected virtual bool CanEdit()
        {
            return HasEditRights;
        }

        protected virtual void GoToEditMode()
        {
            SwitchEditMode(true);
        }

        /// <summary>
        /// Copies the author's name and the change time from stored settings. An AuthorId of -1 or
        /// a ChangedDateUtc of DateTime.MinValue marks an unset value and leaves the current
        /// display value as it was. The stored time is converted to local time for display.
        /// </summary>
        protected void SetChangeAuthor(BimSettingsBase settings)
        {
            if (settings.AuthorId != -1)
            {
                var authorObj = _objectsRepository.GetPerson(settings.AuthorId);
                Author = authorObj.ActualName;
            }

            if (settings.ChangedDateUtc != DateTime.MinValue)
            {
                Changed = settings.ChangedDateUtc.ToLocalTime();
            }
        }

        /// <summary>
        /// Overrides should call the base so that the reset, save and cancel buttons refresh after
        /// IsEditMode changes.
        /// </summary>
        protected virtual void SwitchEditMode(bool isEdit)
        {
            IsEditMode = isEdit;
            _resetCommand.RaiseCanExecuteChanged();
            _saveCommand.RaiseCanExecuteChanged();
            _cancelCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Changes to Errors raise no event themselves, so validation calls this to re-query
        /// CanSaveSettings.
        /// </summary>
        public void OnErrorsChanged()
        {
            _saveCommand.RaiseCanExecuteChanged();
        }

        public Dictionary<object, System.Collections.Generic.IList<string>> Errors
        {
            get;
        }

        /// <summary>
        /// The token source cannot be used after this, so a section must not be reused once
        /// disposed.
        /// </summary>
        public void Dispose()
        {
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
        }
    }
}
