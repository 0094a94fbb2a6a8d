/*
 * Backs the reservations page. It lists the server's reservations with each one's database name,
 * and reloads on the UI thread whenever the server administrator raises UpdatedReservations. Add
 * and Edit open ReservationEditView over a ReservationEditViewModel, given the licence info, the
 * databases and the other reservations, and run its OK command once the dialog is accepted. Delete
 * asks for confirmation and deletes by id. Dispose must be called when the page goes away, because
 * the event subscription keeps this view model reachable from the server administrator.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.MyAdmin.ServerSettings.Reservations
{
    /// <summary>
    /// The server settings' page of the licence seats reserved for departments or positions: the
    /// server's reservations, read again on the server's notice; one added or edited in
    /// ReservationEditView, the selected one deleted after the administrator agrees.
    /// </summary>
    internal class ReservationListSettingsViewModel : PropertyChangedBase, ITitleProvider, IReservationListProvider, IDisposable
    {
        private readonly IServerAdministrator _serverAdministrator;
        private readonly IDialogService _dialogService;
        private readonly ILicenseInfo _licenseInfo;
        private readonly DelegateCommand _editReservationCommand;
        private readonly DelegateCommand _deleteReservationCommand;
        /// <summary>
        /// The handler is kept in a field so Dispose removes the very delegate that was added; a
        /// new lambda would not match and would stay subscribed.
        /// </summary>
        private readonly EventHandler<EventArgs> _onReservationsUpdated;
        private ReservationSettingsItem _selectedReservation;

        public ReservationListSettingsViewModel(string title, IServerAdministrator serverAdministrator, IDialogService dialogService,
            ILicenseInfo licenseInfo)
        {
            Title = title;
            _serverAdministrator = serverAdministrator;
            _dialogService = dialogService;
            _licenseInfo = licenseInfo;
            // Passing null makes the editor start a new reservation instead of editing an existing
            // one.
            AddReservationCommand = new DelegateCommand(() => EditReservation(null)) { Caption = "Add" };
            _editReservationCommand = new DelegateCommand(() => EditReservation(SelectedReservation), () => SelectedReservation != null) { Caption = "Edit" };
            _deleteReservationCommand = new DelegateCommand(DeleteReservation, () => SelectedReservation != null) { Caption = "Delete" };
            ToolbarItems = new ObservableCollection<object>
            {
                new ToolbarButtonItem("miCreate").WithCommand(AddReservationCommand).WithShowCaption(true),
                new ToolbarButtonItem("miReplace").WithCommand(_editReservationCommand).WithShowCaption(true),
                new ToolbarButtonItem("miDelete").WithCommand(_deleteReservationCommand).WithShowCaption(true)
            };
            // The notice can arrive on a transport thread. Invoke runs the reload on the UI
            // thread, where the bound collection must change, and blocks until the reload is done.
            _onReservationsUpdated = (s, e) => _dialogService.UiThreadDispatcher.Invoke(LoadReservations);
            _serverAdministrator.UpdatedReservations += _onReservationsUpdated;
            LoadReservations();
        }

        public string Title { get; }

        public ObservableCollection<ReservationSettingsItem> Reservations { get; } = new ObservableCollection<ReservationSettingsItem>();

        public ReservationSettingsItem SelectedReservation
        {
            get { return _selectedReservation; }
            set
            {
                _selectedReservation = value;
                NotifyOfPropertyChange(nameof(SelectedReservation));
                _editReservationCommand.RaiseCanExecuteChanged();
                _deleteReservationCommand.RaiseCanExecuteChanged();
            }
        }

        public ObservableCollection<object> ToolbarItems { get; }

        public ICommand AddReservationCommand { get; }

        public ICommand EditReservationCommand => _editReservationCommand;

        public ICommand DeleteReservationCommand => _deleteReservationCommand;

        /// <summary>
        /// The page is left: the server's notices are no longer followed.
        /// </summary>
        public void Dispose()
        {
            // Removing the handler more than once is harmless, because removing a delegate that is
            // not subscribed does nothing.
            _serverAdministrator.UpdatedReservations -= _onReservationsUpdated;
        }

        private void LoadReservations()
        {
            Reservations.Clear();
            try
            {
                // The databases are read before any row is added, so if this call or ToDictionary
                // (on a duplicate id) throws, the error is shown with an empty list.
                var databases = _serverAdministrator.GetDatabaseList().ToDictionary(x => x.Id, x => x.Name);
                foreach (var reservation in _serverAdministrator.GetAllReservations())
                {
                    // A reservation whose database is not in the list gets a null name instead of
                    // failing.
                    databases.TryGetValue(reservation.DatabaseId, out var databaseName);
                    Reservations.Add(new ReservationSettingsItem(reservation, databaseName));
                }
            }
            catch (Exception e)
            {
                _dialogService.ShowError(e.Message);
            }
        }

        private void EditReservation(ReservationSettingsItem reservation)
        {
            try
            {
                // The editor gets copies of each database's id, name and state as DatabaseInfo.
                var databases = _serverAdministrator.GetDatabaseList()
                    .Select(x => new DatabaseInfo { Id = x.Id, Name = x.Name, State = x.State })
                    .ToList();
                // Other reservations' units stay checked and disabled in the picker.
                var others = Reservations.Where(x => x != reservation).ToList();
                // The editor receives the full list as well as the others. For a new reservation
                // (null), the others are the whole list.
                var viewModel = new ReservationEditViewModel(_licenseInfo, databases, _dialogService, _serverAdministrator, Reservations, others);
                if (reservation != null)
                    viewModel.Edit(reservation);
                // The OK command runs only if the dialog is accepted and the command can execute.
                // Otherwise the method returns before the reload, leaving the list as it was.
                if (_dialogService.ShowDialog(viewModel.Title, new ReservationEditView { ViewModel = viewModel }, true, true) != true
                    || !viewModel.OkCommand.CanExecute())
                    return;
                viewModel.OkCommand.Execute();
            }
            catch (Exception e)
            {
                _dialogService.ShowError(e.Message);
            }
            // The reload also runs after an error in the editor or the server call.
            LoadReservations();
        }

        private void DeleteReservation()
        {
            var reservation = SelectedReservation;
            // The confirmation names the organisation unit's title, falling back to the database
            // name when the title is null.
            if (_dialogService.AskDeleteConfirmation(reservation.OrganisationUnitTitle ?? reservation.DatabaseName) != true)
                return;
            try
            {
                _serverAdministrator.DeleteReservationById(reservation.Id);
            }
            catch (Exception e)
            {
                _dialogService.ShowError(e.Message);
            }
            // The list is reloaded after a failed delete too, but not when the confirmation is
            // declined.
            LoadReservations();
        }
    }
}
