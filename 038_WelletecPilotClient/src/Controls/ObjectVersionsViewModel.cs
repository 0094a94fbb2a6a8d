using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Tools.ObjectFilters;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Controls
{
    /// <summary>
    /// The file versions of one object as its node shows them: the actual snapshot first, then the
    /// earlier ones newest first, the one chosen (the actual one unless an earlier one was picked)
    /// and the command that makes an earlier version actual again. With an object filter only the
    /// versions it accepts are listed; the actual one is always listed.
    /// </summary>
    public class ObjectVersionsViewModel : PropertyChangedBase, IObjectVersionsManager
    {
        private readonly IViewModelContext _viewModelContext;
        private readonly IObjectFilter _objectFilter;
        private readonly DelegateCommand<FileSnapshotViewModel> _makeActualCommand;

        private IObject _storageItem;
        private List<FileSnapshotViewModel> _allSnapshots;
        private List<FileSnapshotViewModel> _fileSnapshots;
        private bool _isVisible;

        public event EventHandler SelectedSnapshotChanged;

        public ObjectVersionsViewModel(IObject storageItem, IViewModelContext viewModelContext, IObjectFilter objectFilter)
        {
            if (storageItem == null)
            {
                throw new ArgumentNullException(nameof(storageItem));
            }
            if (viewModelContext == null)
            {
                throw new ArgumentNullException(nameof(viewModelContext));
            }

            _storageItem = storageItem;
            _viewModelContext = viewModelContext;
            _objectFilter = objectFilter;
            _makeActualCommand = new DelegateCommand<FileSnapshotViewModel>(MakeActual, CanMakeActual);
        }

        public ICommand MakeActualCommand => _makeActualCommand;

        /// <summary>
        /// Whether the versions panel of the node is open.
        /// </summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible == value)
                {
                    return;
                }
                _isVisible = value;
                NotifyOfPropertyChange(nameof(IsVisible));
            }
        }

        public IEnumerable<FileSnapshotViewModel> FileSnapshots
        {
            get
            {
                if (_fileSnapshots == null)
                {
                    FilterSnapshotsCore();
                }
                return _fileSnapshots;
            }
        }

        /// <summary>
        /// The chosen version is the checked one (the versions list shows them as radio buttons of
        /// one group); the actual one is checked at first.
        /// </summary>
        public FileSnapshotViewModel SelectedSnapshot
        {
            get { return FileSnapshots.FirstOrDefault(s => s.IsChecked); }
            set
            {
                if (value == null || value.IsChecked)
                {
                    return;
                }
                value.IsChecked = true;
            }
        }

        /// <summary>
        /// Nothing chosen counts as the actual version.
        /// </summary>
        public bool IsActualSelected => SelectedSnapshot == null || SelectedSnapshot.IsActual;

        /// <summary>
        /// The files of the chosen version; of the actual snapshot while it is the one chosen.
        /// </summary>
        public IEnumerable<INFile> CurrentFiles => IsActualSelected ? _storageItem.ActualFileSnapshot.Files : SelectedSnapshot.Files;

        public IObject CurrentVersionedObject => _storageItem;

        /// <summary>
        /// Creation time of the newest earlier snapshot, null when the object has only its actual
        /// one.
        /// </summary>
        public DateTime? PreviousFileSnapshotDate
        {
            get
            {
                var previous = _storageItem.PreviousFileSnapshots;
                if (previous == null || previous.Count == 0)
                {
                    return null;
                }
                return previous.Max(s => s.Created);
            }
        }

        public void RestoreActualVersion()
        {
            SelectedSnapshot = FileSnapshots.FirstOrDefault(s => s.IsActual);
        }

        /// <summary>
        /// Applies the object filter again to the versions, e.g. after its criteria changed. A
        /// chosen version the filter now hides falls back to the actual one.
        /// </summary>
        public void FilterSnapshots()
        {
            var selected = _allSnapshots?.FirstOrDefault(s => s.IsChecked);
            FilterSnapshotsCore();
            if (selected != null && !_fileSnapshots.Contains(selected))
            {
                RestoreActualVersion();
            }
            NotifyOfPropertyChange(nameof(FileSnapshots));
        }

        /// <summary>
        /// Takes the object's new state: the versions are built again, and the choice is kept by its
        /// creation time if that version still stands.
        /// </summary>
        public void Update(IObject storageItem)
        {
            var selected = _allSnapshots?.FirstOrDefault(s => s.IsChecked && !s.IsActual);
            _storageItem = storageItem;
            _allSnapshots = null;
            FilterSnapshotsCore();
            var stillStanding = selected == null ? null : _fileSnapshots.FirstOrDefault(s => !s.IsActual && s.DateUtc == selected.DateUtc);
            if (stillStanding != null)
            {
                stillStanding.IsChecked = true;
            }
            NotifyOfAllPropertiesChanged();
        }

        private void FilterSnapshotsCore()
        {
            if (_allSnapshots == null)
            {
                _allSnapshots = CreateSnapshots();
            }
            _fileSnapshots = _allSnapshots
                .Where(s => s.IsActual || _objectFilter == null || _objectFilter.ObjectFileSnapshotMatches(_storageItem, GetSnapshot(s)))
                .ToList();
        }

        private INFilesSnapshot GetSnapshot(FileSnapshotViewModel snapshot)
        {
            return snapshot.IsActual
                ? _storageItem.ActualFileSnapshot
                : _storageItem.PreviousFileSnapshots.FirstOrDefault(s => s.Created == snapshot.DateUtc);
        }

        private List<FileSnapshotViewModel> CreateSnapshots()
        {
            var context = _viewModelContext.Context;
            var repository = context.GetRepository();
            var dispatcher = _viewModelContext.DialogService.UiThreadDispatcher;
            var connectionListener = _viewModelContext.ConnectionListener;
            var groupId = _storageItem.Id.ToString();

            var result = new List<FileSnapshotViewModel>();
            if (_storageItem.ActualFileSnapshot != null)
            {
                result.Add(new FileSnapshotViewModel(this, _storageItem.ActualFileSnapshot, repository, context, dispatcher, _storageItem, groupId, connectionListener, true)
                {
                    IsChecked = true
                });
            }
            if (_storageItem.PreviousFileSnapshots != null)
            {
                result.AddRange(_storageItem.PreviousFileSnapshots
                    .OrderByDescending(s => s.Created)
                    .Select(s => new FileSnapshotViewModel(this, s, repository, context, dispatcher, _storageItem, groupId, connectionListener)));
            }
            foreach (var snapshot in result)
            {
                snapshot.PropertyChanged += OnSnapshotPropertyChanged;
            }

            // Numbered from the oldest version, which is number 1.
            var number = result.Count;
            foreach (var snapshot in result)
            {
                snapshot.Number = number--;
            }
            return result;
        }

        private bool CanMakeActual(FileSnapshotViewModel snapshot)
        {
            var item = snapshot ?? SelectedSnapshot;
            return item != null && !item.IsActual && !item.IsDeleted;
        }

        /// <summary>
        /// The chosen earlier version's files become a new actual snapshot, with that version's
        /// reason; the history keeps every earlier snapshot.
        /// </summary>
        private void MakeActual(FileSnapshotViewModel snapshot)
        {
            var item = snapshot ?? SelectedSnapshot;
            if (!CanMakeActual(item))
            {
                return;
            }

            var modifier = _viewModelContext.Context.GetRepository().NewModifier();
            modifier.EditObject(_storageItem.Id).MakeSnapshotActual(item.Reason, item.Files.Select(f => f.Dto), item.DateUtc);
            modifier.Apply();
        }

        /// <summary>
        /// Checking a version unchecks the others and tells the node which files it shows now.
        /// </summary>
        private void OnSnapshotPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var snapshot = (FileSnapshotViewModel)sender;
            if (e.PropertyName != nameof(FileSnapshotViewModel.IsChecked) || !snapshot.IsChecked)
            {
                return;
            }
            foreach (var other in _allSnapshots.Where(s => !ReferenceEquals(s, snapshot) && s.IsChecked))
            {
                other.IsChecked = false;
            }
            NotifyOfPropertyChange(nameof(SelectedSnapshot));
            NotifyOfPropertyChange(nameof(IsActualSelected));
            NotifyOfPropertyChange(nameof(CurrentFiles));
            _makeActualCommand.RaiseCanExecuteChanged();
            SelectedSnapshotChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
