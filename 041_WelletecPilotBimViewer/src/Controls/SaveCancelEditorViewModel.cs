/*
 * A view model that switches between view and edit modes: GoToEditModeCommand turns IsEditMode on,
 * while SaveCommand and CancelCommand turn it off. Subclasses override the virtual actions to do
 * the real work and override CanGoToEditMode to gate entry into edit mode. The base versions only
 * change the mode.
 */
using System.Windows.Input;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Prism.Commands;

namespace Welletec.Pilot.BimViewer.Controls
{
    public class SaveCancelEditorViewModel : PropertyChangedBase
    {
        private readonly DelegateCommand _saveCommand;
        private readonly DelegateCommand _cancelCommand;
        private readonly DelegateCommand _goToEditModeCommand;

        private bool _isEditMode;

        public SaveCancelEditorViewModel()
        {
            _saveCommand = new DelegateCommand(Save);
            _cancelCommand = new DelegateCommand(Cancel);
            _goToEditModeCommand = new DelegateCommand(GoToEditMode, CanGoToEditMode);
        }

        public ICommand SaveCommand => _saveCommand;

        public ICommand CancelCommand => _cancelCommand;

        public ICommand GoToEditModeCommand => _goToEditModeCommand;

        public bool IsEditMode
        {
            get => _isEditMode;
            set
            {
                _isEditMode = value;
                NotifyOfPropertyChange(nameof(IsEditMode));
            }
        }

        /// <summary>
        /// The mode switch happens only in these base methods, so an override of Save or Cancel
        /// that must still leave edit mode has to call the base method.
        /// </summary>
        protected virtual void Save()
        {
            SwitchEditMode(false);
        }

        protected virtual void Cancel()
        {
            SwitchEditMode(false);
        }

        protected virtual bool CanGoToEditMode()
        {
            return true;
        }

        protected virtual void GoToEditMode()
        {
            SwitchEditMode(true);
        }

        /// <summary>
        /// After each switch, CanExecuteChanged is raised on all three commands so that bound
        /// buttons requery. Only GoToEditModeCommand has a can-execute check, through
        /// CanGoToEditMode.
        /// </summary>
        private void SwitchEditMode(bool isEdit)
        {
            IsEditMode = isEdit;
            _saveCommand.RaiseCanExecuteChanged();
            _cancelCommand.RaiseCanExecuteChanged();
            _goToEditModeCommand.RaiseCanExecuteChanged();
        }
    }
}
