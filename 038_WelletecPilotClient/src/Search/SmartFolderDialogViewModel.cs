/*
 * Shared base for the create and edit smart folder dialogs. It owns the card view model and turns
 * each validity change into a call to InvalidateCommandsCanExecute.
 */
using Welletec.Pilot.Client.Search;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Search
{
    abstract class SmartFolderDialogViewModel : PropertyChangedBase
    {
        private readonly SmartFolderCardViewModel _smartFolderCardViewModel;

        public abstract string DisplayName
        {
            get;
        }

        protected SmartFolderDialogViewModel(IContextWrapper context, IDialogService dialogService)
        {            
            _smartFolderCardViewModel = new SmartFolderCardViewModel(context, dialogService);
            // Subclasses override InvalidateCommandsCanExecute to refresh their own commands.
            _smartFolderCardViewModel.IsValidChanged += (o, e) => InvalidateCommandsCanExecute();
        }

        public SmartFolderCardViewModel SmartFolderCardViewModel
        {
            get { return _smartFolderCardViewModel; }
        }

        /// <summary>
        /// Both dirty and valid are needed, so an unchanged but valid card cannot be applied.
        /// </summary>
        protected bool CanApplyChanges()
        {
            return _smartFolderCardViewModel.IsDirty && _smartFolderCardViewModel.IsValid;
        }

        protected virtual void InvalidateCommandsCanExecute()
        {
        }
    }
}
