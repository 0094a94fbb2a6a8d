using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Client;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.MyAdmin.ServerSettings.AdminActionJournal;
using Welletec.Pilot.MyAdmin.ServerSettings.GeneralServerSettings;
using Welletec.Pilot.MyAdmin.ServerSettings.License;
using Welletec.Pilot.MyAdmin.ServerSettings.Reservations;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Controls.Windows;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// Switches the main window between the database list, the server settings and an opened
    /// database.
    /// </summary>
    class NavigationService : INavigationService
    {
        private readonly MainWindow _window;
        private readonly IDialogService _dialogService;
        private readonly IConnectionSettingsStore _connectionSettingsStore;
        private readonly IAdminContextOwner _contextOwner;
        private ITitleProvider[] _serverSettingsPages = new ITitleProvider[0];

        public NavigationService(MainWindow window, IDialogService dialogService, IConnectionSettingsStore connectionSettingsStore,
            IAdminContextOwner contextOwner)
        {
            _window = window;
            _dialogService = dialogService;
            _connectionSettingsStore = connectionSettingsStore;
            _contextOwner = contextOwner;
            CreateDatabaseCommand = new DelegateCommand(CreateDatabase);
            SettingsCommand = new DelegateCommand(ShowSettings);
            // The server settings' pages are shown by 005's views; the journal is read again each
            // time its page is shown.
            _window.Resources.Add(new DataTemplateKey(typeof(GeneralServerSettingsViewModel)),
                new DataTemplate { VisualTree = new FrameworkElementFactory(typeof(GeneralServerSettingsView)) });
            var journalView = new FrameworkElementFactory(typeof(AdminJournalView));
            journalView.SetBinding(AdminJournalView.ViewModelProperty, new Binding());
            journalView.SetBinding(AdminJournalView.IsActiveProperty, new Binding(nameof(UIElement.IsVisible)) { RelativeSource = RelativeSource.Self });
            _window.Resources.Add(new DataTemplateKey(typeof(AdminJournalViewModel)), new DataTemplate { VisualTree = journalView });
            _window.Resources.Add(new DataTemplateKey(typeof(LicenseListViewModel)),
                new DataTemplate { VisualTree = new FrameworkElementFactory(typeof(LicenseListView)) });
            _window.Resources.Add(new DataTemplateKey(typeof(ReservationListSettingsViewModel)), new DataTemplate { VisualTree = ReservationListView() });
            // The selected type of a database page is shown by 005's TypeDetailsView.
            var typeDetailsView = new FrameworkElementFactory(typeof(TypeDetailsView));
            typeDetailsView.SetBinding(TypeDetailsView.ViewModelProperty, new Binding());
            _window.Resources.Add(new DataTemplateKey(typeof(TypeDetailsViewModel)), new DataTemplate { VisualTree = typeDetailsView });
        }

        /// <summary>
        /// Opens the new database dialog (005's DatabaseEditView over DatabaseCreateViewModel).
        /// </summary>
        public ICommand CreateDatabaseCommand { get; }

        /// <summary>
        /// Opens MyAdmin's settings (005's SettingsDialogView over SettingsDialogViewModel); OK
        /// saves them and closes.
        /// </summary>
        public ICommand SettingsCommand { get; }

        public DatabaseListControlViewModel DatabaseList { get; set; }

        public void NavigateToDatabase(DatabaseInfo database)
        {
            try
            {
                var databaseContext = _contextOwner.Context.ServerAdministrator.OpenDatabase(database.Name, database.Id);
                var orgStructure = new OrgStructureViewModel(databaseContext, new ContextDispatcher(_window.Dispatcher), false);
                _window.ShowPage(new DatabasePageViewModel(databaseContext, orgStructure, this, _dialogService,
                    _contextOwner.Context.ServerAdministrator.RemoteFileSystem, _connectionSettingsStore, _contextOwner), "Database");
            }
            catch (Exception e)
            {
                _dialogService.ShowError(e.Message);
            }
        }

        private void CreateDatabase()
        {
            var viewModel = new DatabaseCreateViewModel(_contextOwner.Context.ServerAdministrator, _connectionSettingsStore, _dialogService);
            var view = new DatabaseEditView { ViewModel = viewModel, Owner = _window };
            viewModel.CloseRequested += (s, result) => view.DialogResult = result;
            view.ShowDialog();
        }

        private void ShowSettings()
        {
            var view = new SettingsDialogView
            {
                DataContext = new SettingsDialogViewModel((IApplicationSettingsProvider)Application.Current),
                Owner = _window
            };
            view.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((s, e) =>
            {
                if (e.OriginalSource is Button button && button.IsDefault)
                    view.DialogResult = true;
            }));
            view.ShowDialog();
        }

        /// <summary>
        /// The reservations page (005 holds no view for it): its toolbar and the reservations.
        /// </summary>
        private static FrameworkElementFactory ReservationListView()
        {
            var panel = new FrameworkElementFactory(typeof(DockPanel));
            var toolbar = new FrameworkElementFactory(typeof(ToolbarStripe));
            toolbar.SetValue(DockPanel.DockProperty, Dock.Top);
            toolbar.SetBinding(ToolbarStripe.ItemsSourceProperty, new Binding(nameof(ReservationListSettingsViewModel.ToolbarItems)));
            panel.AppendChild(toolbar);
            var grid = new FrameworkElementFactory(typeof(DataGrid));
            grid.SetValue(DataGrid.IsReadOnlyProperty, true);
            grid.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(ReservationListSettingsViewModel.Reservations)));
            grid.SetBinding(Selector.SelectedItemProperty, new Binding(nameof(ReservationListSettingsViewModel.SelectedReservation)) { Mode = BindingMode.TwoWay });
            panel.AppendChild(grid);
            return panel;
        }

        public void BackToDatabaseList()
        {
            LeaveServerSettings();
            _window.ShowPage(DatabaseList, "DatabaseList");
        }

        /// <summary>
        /// The server settings' pages that follow the server's notices stop following them.
        /// </summary>
        private void LeaveServerSettings()
        {
            foreach (var page in _serverSettingsPages.OfType<IDisposable>())
                page.Dispose();
            _serverSettingsPages = new ITitleProvider[0];
        }

        public void NavigateToServerSettings()
        {
            LeaveServerSettings();
            var licenses = new LicenseListViewModel("Licences", _contextOwner.Context.ServerAdministrator, _dialogService);
            var pages = new ITitleProvider[]
            {
                new GeneralServerSettingsViewModel("Administrators", _contextOwner.Context.ServerAdministrator, _dialogService),
                new AdminJournalViewModel("Journal", _contextOwner.Context.ServerAdministrator, _dialogService),
                licenses,
                new ReservationListSettingsViewModel("Reservations", _contextOwner.Context.ServerAdministrator, _dialogService, licenses)
            };
            _serverSettingsPages = pages;
            var serverSettings = new ServerSettingsControlViewModel(_connectionSettingsStore, this, _contextOwner, pages);
            _window.ShowPage(serverSettings, "ServerSettings");
        }

        public void NavigateToReservedConnections(AbstractWorkplace workplace)
        {
            NavigateToServerSettings();
        }
    }
}
