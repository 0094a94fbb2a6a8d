/*
 * Backs a form that creates or edits a connection reservation, which combines a license, a
 * product, a launched database, a set of departments or positions, and a connection amount.
 * Choosing a license refills the product list and selects its first product, which recomputes the
 * connections still free for that pair. This chain runs once from the constructor and again
 * whenever license info changes. Org units are picked in a dialog opened on the selected database,
 * and units already reserved for the same database, license and product are shown checked and
 * disabled. Edit loads an existing reservation into the same state, and OkCommand sends the result
 * to the server administrator.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using DReservation = Welletec.Pilot.PostgresConnector.UpdateScripts.Config.DReservation;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.MyAdmin.Properties;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Dialogs;
using Welletec.Pilot.Controls.Dialogs.DialogService;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using VisualElementsResources = Welletec.Pilot.VisualElements.Properties.Resources;

namespace Welletec.Pilot.MyAdmin
{
    internal class ReservationEditViewModel : PropertyChangedBase, ITitleProvider
    {
        private readonly ILicenseInfo _licenseInfo;
        private readonly IDialogService _dialogService;
        private readonly IServerAdministrator _serverAdministrator;
        /// <summary>
        /// Reservations whose amounts count as busy seats when AvailableConnections is computed; it
        /// is only read here.
        /// </summary>
        private readonly ObservableCollection<ReservationSettingsItem> _reservationSettingsItems;
        /// <summary>
        /// Reservations whose org units are passed to the picker as checked and disabled.
        /// </summary>
        private readonly IEnumerable<ReservationSettingsItem> _existedReservations;
        private LicenseDataEx _selectedLicense;
        private List<Product> _products;
        private Product _selectedProduct;
        private List<DatabaseInfo> _databases;
        private DatabaseInfo _selectedDatabase;
        /// <summary>
        /// This is initialised here because the IsDepartment setter, run from the constructor,
        /// calls OrgUnits.Clear().
        /// </summary>
        private ObservableCollection<OrgUnitModel> _orgUnits = new ObservableCollection<OrgUnitModel>();
        private int _amount;
        private bool _isDepartment;
        private int _availableConnections;

        public ReservationEditViewModel(ILicenseInfo licenseInfo, List<DatabaseInfo> databases, IDialogService dialogService,
            IServerAdministrator serverAdministrator,
            ObservableCollection<ReservationSettingsItem> reservationSettingsItems, IEnumerable<ReservationSettingsItem> existedReservations)
        {
            _licenseInfo = licenseInfo;
            _dialogService = dialogService;
            _serverAdministrator = serverAdministrator;
            _reservationSettingsItems = reservationSettingsItems;
            _existedReservations = existedReservations;

            // Both commands are created before FillLicenses because the SelectedProduct setter,
            // reached through SelectedLicense and FillProducts, calls
            // OkCommand.RaiseCanExecuteChanged.
            ShowOrgUnitItemsListCommand = new DelegateCommand(SelectOrgUnits);
            OkCommand = new DelegateCommand(SaveReservation, CanSave);

            FillLicenses();
            // Only Launched or AdminLaunched databases are offered. If none qualify,
            // SelectedDatabase stays null and SelectOrgUnits returns at once.
            Databases = databases.Where(x => x.State == DatabaseState.Launched || x.State == DatabaseState.AdminLaunched).ToList();
            SelectedDatabase = Databases.FirstOrDefault();
            licenseInfo.LicenseInfoChanged += LicenseInfo_LicenseInfoChanged;
            // _isDepartment starts false, so this assignment passes the inequality check and runs
            // the full setter: it clears OrgUnits, sets Amount to 1 and refreshes the caption and
            // command.
            IsDepartment = true;
            // A fresh id marks a new reservation. Edit overwrites it with the id of the
            // reservation being edited.
            Id = Guid.NewGuid();
        }

        public Guid Id { get; set; }
        public string Title => Resources.AddReservationCommandName;

        public ObservableCollection<LicenseDataEx> Licenses { get; set; }

        public List<Product> Products
        {
            get => _products;
            set
            {
                _products = value;
                NotifyOfPropertyChange(() => Products);
            }
        }

        public List<DatabaseInfo> Databases
        {
            get => _databases;
            set
            {
                _databases = value;
                NotifyOfPropertyChange(() => Databases);
            }
        }

        public LicenseDataEx SelectedLicense
        {
            get => _selectedLicense;
            set
            {
                _selectedLicense = value;
                FillProducts(_selectedLicense);
                NotifyOfPropertyChange(() => SelectedLicense);
            }
        }

        public Product SelectedProduct
        {
            get => _selectedProduct;
            set
            {
                _selectedProduct = value;
                if (_selectedProduct != null)
                {
                    // Busy seats are the summed Amount of every listed reservation with this
                    // license and product, across all databases. For example, 10 workplaces with
                    // matching reservations of 3 and 4 leave 3 available.
                    var connectionIsBusy = _reservationSettingsItems.Where(x => x.LicenseId == SelectedLicense.LicenseData.Id && x.ProductId == _selectedProduct.LicenseCode)
                            .Sum(x => x.Amount);

                    AvailableConnections = SelectedProduct.Workplaces - connectionIsBusy;
                }
                else
                {
                    // With no product there is nothing to reserve, so no connections are
                    // available.
                    AvailableConnections = 0;
                }

                // CanSave checks SelectedProduct, so the Ok button is re-evaluated here.
                OkCommand.RaiseCanExecuteChanged();
                NotifyOfPropertyChange(() => SelectedProduct);
            }
        }

        public DatabaseInfo SelectedDatabase
        {
            get => _selectedDatabase;
            set
            {
                _selectedDatabase = value;
                NotifyOfPropertyChange(() => SelectedDatabase);
            }
        }

        public ObservableCollection<OrgUnitModel> OrgUnits
        {
            get => _orgUnits;
            set
            {
                _orgUnits = value;
                NotifyOfPropertyChange(() => OrgUnits);
            }
        }

        public int Amount
        {
            get => _amount;
            set
            {
                _amount = value;
                NotifyOfPropertyChange(() => Amount);
            }
        }

        /// <summary>
        /// Switching between department and position mode discards the chosen org units and resets
        /// Amount to 1, because the picker checks only one kind per mode. Assigning the current
        /// value does nothing.
        /// </summary>
        public bool IsDepartment
        {
            get => _isDepartment;
            set
            {
                if (_isDepartment != value)
                {
                    _isDepartment = value;
                    OrgUnits.Clear();
                    Amount = 1;
                    OkCommand.RaiseCanExecuteChanged();
                    NotifyOfPropertyChange(() => IsDepartment);
                    NotifyOfPropertyChange(() => SelectedOrgUnitsString);
                }
            }
        }

        public int AvailableConnections
        {
            get => _availableConnections;
            set
            {
                _availableConnections = value;
                NotifyOfPropertyChange(() => AvailableConnections);
            }
        }


        public DelegateCommand ShowOrgUnitItemsListCommand { get; set; }
        public DelegateCommand OkCommand { get; set; }

        /// <summary>
        /// Picked units are joined as "Title (id)" with the id padded to four digits, for example
        /// "Sales (0042); Support (0107)". With nothing picked, a prompt caption for the current
        /// mode is shown instead.
        /// </summary>
        public string SelectedOrgUnitsString
        {
            get
            {
                return OrgUnits.Any()
                    ? string.Join("; ", OrgUnits.Select(x => $"{x.Title} ({x.Id:D4})").Where(x => !string.IsNullOrEmpty(x)))
                    : (IsDepartment ? Resources.SelectDepartmentCaption : Resources.SelectPositionsCaption);
            }
        }

        /// <summary>
        /// Loads a reservation into the form. An unknown database or license falls back to the
        /// first entry in the list. If the list is empty, the method returns early and the rest of
        /// the form keeps its previous state.
        /// </summary>
        public void Edit(ReservationSettingsItem reservation)
        {
            var database = Databases.FirstOrDefault(x => x.Id == reservation.DatabaseId);
            if (database == null)
            {
                database = Databases.FirstOrDefault();
            }

            if (database == null)
            {
                return;
            }
            SelectedDatabase = database;

            var licenseData = Licenses.FirstOrDefault(x => x.LicenseData?.Id == reservation.LicenseId);
            if (licenseData == null)
            {
                licenseData = Licenses.FirstOrDefault();
            }
            if (licenseData == null)
            {
                return;
            }

            // SelectedLicense must be set before the product lookup, because its setter refills
            // Products with this license's products.
            SelectedLicense = licenseData;
            var product = Products.FirstOrDefault(x => x.LicenseCode == reservation.ProductId);
            if (product == null)
            {
                // The product can still be null here if the license has no products, which leaves
                // AvailableConnections at 0.
                product = Products.FirstOrDefault();
            }

            SelectedProduct = product;
            var databaseContext = _serverAdministrator.OpenDatabase(SelectedDatabase.Name, SelectedDatabase.Id);
            // Each unit is fetched by id from the selected database. The mode comes from the last
            // unit's kind and is written to the field directly, bypassing the setter so the units
            // just added are not cleared.
            foreach (var orgId in reservation.OrgStructureNodes.Ids)
            {
                var orgUnit = databaseContext.GetOrganisationUnit(orgId);
                OrgUnits.Add(new OrgUnitModel(orgUnit.Id, orgUnit.Title, orgUnit.Kind == OrgUnitKind.Position));
                _isDepartment = orgUnit.Kind != OrgUnitKind.Position;

            }

            // Amount is assigned after the units are loaded, so it keeps the stored value rather
            // than the setter default of 1.
            Amount = reservation.Amount;
            Id = reservation.Id;
            OkCommand.RaiseCanExecuteChanged();
            // IsDepartment was changed through its field, so its notification is raised here by
            // hand.
            NotifyOfPropertyChange(() => IsDepartment);
            NotifyOfPropertyChange(() => SelectedOrgUnitsString);
        }

        /// <summary>
        /// A null license, or one without LicenseData, yields an empty product list.
        /// SelectedProduct then becomes null, AvailableConnections becomes 0 and Ok is disabled.
        /// </summary>
        private void FillProducts(LicenseDataEx licenseDataEx)
        {
            if (licenseDataEx?.LicenseData != null)
            {
                Products = licenseDataEx.LicenseData.License.Products.ToList();
            }
            else
            {
                Products = new List<Product> { };
            }

            SelectedProduct = Products.FirstOrDefault();
        }

        /// <summary>
        /// Opens the org-unit picker on the selected database and replaces the selection with the
        /// units the user checks.
        /// </summary>
        private void SelectOrgUnits()
        {
            if (SelectedDatabase == null) return;
            var positionDialogOption = new PositionDialogOption(null, true, WindowStyle.ThemeWindow, IntPtr.Zero, VisualElementsResources.OkString,
                !IsDepartment, true);
            // In department mode only departments can be checked, and in position mode only
            // positions.
            positionDialogOption.AllowDepartmentChecking = IsDepartment;
            positionDialogOption.AllowPositionsChecking = !IsDepartment;
            positionDialogOption.ShowGroups = false;
            // Units already reserved on the same database, license and product are shown checked
            // but disabled.
            var disabledOrgUnits =
                _existedReservations.Where(x => x.DatabaseId == SelectedDatabase.Id && x.LicenseId == SelectedLicense.LicenseData.Id && x.ProductId == SelectedProduct.LicenseCode)
                    .SelectMany(r => r.OrgStructureNodes.Ids).ToList();

            positionDialogOption.CheckedDisabledOrgUnits = disabledOrgUnits;
            var databaseContext = _serverAdministrator.OpenDatabase(SelectedDatabase.Name, SelectedDatabase.Id);

            var checkedItems =
                _dialogService.ShowOrganisationUnitsPickerDialog(databaseContext,
                    out var orgStractureItems, positionDialogOption);

            // Any dialog result other than true leaves the current selection untouched.
            if (checkedItems != true) return;
            OrgUnits.Clear();

            foreach (var orgStractureItem in orgStractureItems)
            {
                // Each returned item is expected to be an OrgStructureNodeViewModel; the cast
                // throws for any other type.
                var orgUnit = (OrgStructureNodeViewModel)orgStractureItem;
                OrgUnits.Add(new OrgUnitModel(orgUnit.Id, orgUnit.Title, orgUnit.Kind == OrgUnitKind.Position));
            }

            // In position mode each position takes one connection, so picking 3 positions sets
            // Amount to 3. Department mode keeps the amount the user entered.
            if (!IsDepartment)
            {
                Amount = OrgUnits.Count;
            }

            NotifyOfPropertyChange(() => SelectedOrgUnitsString);
            OkCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// This requires at least one org unit and a product. Every place that changes either of
        /// them calls RaiseCanExecuteChanged.
        /// </summary>
        private bool CanSave()
        {
            return OrgUnits.Any() && SelectedProduct != null;
        }

        /// <summary>
        /// Builds a reservation record from the form. IsLastLeaf is true in position mode, and Id
        /// is either the fresh constructor id or the one loaded by Edit. The record is passed to
        /// UpdateReservations, after which OnReservationsUpdated is called.
        /// </summary>
        private void SaveReservation()
        {

            var newReservation = new DReservation
            {
                DatabaseId = SelectedDatabase.Id,
                OrganisationUnitIds = OrgUnits.Select(x=>x.Id).ToList(),
                IsLastLeaf = !IsDepartment,
                ProductId = SelectedProduct.LicenseCode,
                Amount = Amount,
                LicenseId = SelectedLicense.LicenseData.Id,
                Id = Id
            };

            _serverAdministrator.UpdateReservations(newReservation);
            _serverAdministrator.OnReservationsUpdated();
        }

        /// <summary>
        /// When license info changes, any selection the user made is replaced by the first license
        /// and its first product.
        /// </summary>
        private void LicenseInfo_LicenseInfoChanged(object sender, LicenseEventArgs e)
        {
            FillLicenses();
           
        }

        private void FillLicenses()
        {
            Licenses = _licenseInfo.LicenseList;
            SelectedLicense = Licenses.FirstOrDefault();
        }
    }

}
