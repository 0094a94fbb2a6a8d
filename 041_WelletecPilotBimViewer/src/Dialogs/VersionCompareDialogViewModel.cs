/*
 * Dialog view model that lets the user pick two versions and run a comparison through an injected
 * comparer. It listens to the shared versions view model so that the compare command is
 * re-evaluated whenever either selected version changes. Both compare and close detach that
 * listener before calling CloseView, passing true after a comparison and false on close.
 */
using System;
using System.Linq;
using Welletec.Pilot.BimViewer.Viewer.Versions.BimObjectVersions;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Prism.Commands;
using System.ComponentModel;
using System.Windows.Input;

namespace Welletec.Pilot.BimViewer.Dialogs
{
    public class VersionCompareDialogViewModel : PropertyChangedBase, IDisposable
    {
        private readonly DelegateCommand _compareCommand;
        private readonly IComparer _comparer;

        public VersionCompareDialogViewModel(ObjectsVersionsCompareViewModel viewModel, IComparer comparer)
        {
            _comparer = comparer;
            VersionsViewModel = viewModel;
            // This subscription keeps the dialog referenced from the versions view model until
            // Dispose removes it.
            VersionsViewModel.PropertyChanged += VersionsViewModelOnPropertyChanged;

            _compareCommand = new DelegateCommand(Compare, CanCompare);
            CloseCommand = new DelegateCommand(() =>
            {
                Dispose();
                CloseView(false);
            });
        }

        public ObjectsVersionsCompareViewModel VersionsViewModel { get; }
        public ICommand CompareCommand => _compareCommand;
        public ICommand CloseCommand { get; }

        public void Compare()
        {
            // Only the ids of the right-hand model parts are passed, as a new list; the dim model
            // parts are passed as they are.
            _comparer.CompareVersions(VersionsViewModel.SelectedVersion, VersionsViewModel.SelectedVersionToCompare,
                VersionsViewModel.RightModelPartsList.Select(x => x.ModelPartId).ToList(), VersionsViewModel.DimModelParts);
            Dispose();
            CloseView(true);
        }

        private void VersionsViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes are ignored, because CanCompare reads only the two selected
            // versions.
            if (e.PropertyName == nameof(VersionsViewModel.SelectedVersion) || e.PropertyName == nameof(VersionsViewModel.SelectedVersionToCompare))
            {
                _compareCommand.RaiseCanExecuteChanged();
            }
        }

        public bool CanCompare()
        {
            // A disabled comparison target blocks the command even when both versions are chosen.
            return VersionsViewModel.SelectedVersion != null && VersionsViewModel.SelectedVersionToCompare != null && !VersionsViewModel.SelectedVersionToCompare.IsDisabled;
        }

        public void Dispose()
        {
            VersionsViewModel.PropertyChanged -= VersionsViewModelOnPropertyChanged;
        }
    }
}
