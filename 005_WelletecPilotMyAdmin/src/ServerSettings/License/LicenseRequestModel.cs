/*
 * Backs a license request form that gathers organization details, a commercial type, a month count
 * and product selections, then turns them into a LicenseData that is either sent by mail or
 * written to a .pilotreq file. Edits to the organization model, the products view model, the month
 * count, the commercial type or the validation flag all pass through OnDataChanged, which marks
 * the data as changed and makes both commands re-query CanSubmit. The two commands share that one
 * check. ProductsViewModel must exist before CommercialType is assigned, because its setter writes
 * to it.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.MyAdmin.Properties;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElementsLicense;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Win32;

namespace Welletec.Pilot.MyAdmin.ServerSettings.License
{
    public class LicenseRequestModel : PropertyChangedBase, ISingleValidationErrorHandler
    {
        private bool _isDataChanged;
        private bool _isTrial;
        private bool _isTemporary;
        private bool _nonCommercialUsage;

        private string _subtitleDialogText;
        private CommercialType _commercialType;

        private OrganizationInfoModel _orgInfo;


        private ProductsViewModel _productsViewModel;

        private int _monthCount;
        private bool _hasValidationError;

        public DelegateCommand SaveCommand { get; private set; }

        public DelegateCommand OkCommand { get; private set; }

        public string SubtitleDialogText
        {
            get { return _subtitleDialogText; }
            set
            {
                _subtitleDialogText = value;
                NotifyOfPropertyChange("SubtitleDialogText");
            }
        }

        public CommercialType CommercialType
        {
            get { return _commercialType; }
            set
            {
                _commercialType = value;
                // Derives three flags from one value. For example, NonCommercialTemporary sets
                // _isTemporary and _nonCommercialUsage, leaves _isTrial false, and so gives 12
                // months, while Trial alone gives 2.
                _isTrial = _commercialType == CommercialType.Trial;
                _isTemporary = _commercialType == CommercialType.CommercialTemporary ||
                               _commercialType == CommercialType.NonCommercialTemporary;
                _nonCommercialUsage = _commercialType == CommercialType.NonCommercial ||
                                      _commercialType == CommercialType.NonCommercialTemporary;
                ProductsViewModel.IsTrial = _isTrial;
                MonthCount = _isTrial ? 2 : 12;
                NotifyOfPropertyChange("CommercialType");
                OnDataChanged();
            }
        }

        public OrganizationInfoModel OrgInfo
        {
            get { return _orgInfo; }
            set
            {
                _orgInfo = value;
                NotifyOfPropertyChange("OrgInfo");
            }
        }


        public ProductsViewModel ProductsViewModel
        {
            get { return _productsViewModel; }
            set
            {
                _productsViewModel = value;
                NotifyOfPropertyChange("ProductsViewModel");
            }
        }

        public int MonthCount
        {
            get { return _monthCount; }
            set
            {
                _monthCount = value;
                NotifyOfPropertyChange("MonthCount");
                OnDataChanged();
            }
        }

        public object MonthTitle
        {
            get
            {
                if (_isTrial)
                    return Resources.LicenseRequestMonthsTitleForTrialLicense;
                if (_isTemporary)
                    return Resources.LicenseRequestMonthsTitleForFullTemperaryLicense;
                return Resources.LicenseRequestMonthsTitleForFullLicense;
            }
        }

        /// <summary>
        /// Chains to the other constructor first, so OrgInfo and ProductsViewModel are built before
        /// the CommercialType setter uses them; the setter then resets MonthCount for the chosen
        /// type.
        /// </summary>
        public LicenseRequestModel(LicenseData licenseData, CommercialType commercialType) : this(licenseData)
        {
            CommercialType = commercialType;
        }

        public LicenseRequestModel(LicenseData licenseData)
        {
            OkCommand = new DelegateCommand(ClickOk, CanSubmit);
            SaveCommand = new DelegateCommand(SaveRequestFile, CanSubmit);
            OrgInfo = new OrganizationInfoModel();
            // Any organization field change re-evaluates both commands.
            OrgInfo.PropertyChanged += delegate { OnDataChanged(); };

            ProductsViewModel = new ProductsViewModel();

            ProductsViewModel.Init(LicenseType.Pilot);
            ProductsViewModel.SetAllChecked();

            ProductsViewModel.PropertyChanged += delegate { OnDataChanged(); };
            _isDataChanged = false;

            // When an existing license is passed in, the form counts as changed at once and is
            // prefilled from it.
            if (licenseData != null)
            {
                _isDataChanged = true;
                ReadExistedLicense(licenseData);
            }

            // Setting MonthCount goes through OnDataChanged, which also marks the data as changed.
            MonthCount = _isTrial ? 2 : 12;
        }

        private void SaveRequestFile()
        {
            // Each call builds a new LicenseData with a fresh Guid, and its Id becomes the
            // suggested file name.
            var reqFile = GenerateLicenseData();

            var saveReqFileDialog = new SaveFileDialog
            {
                FileName = reqFile.Id + ".pilotreq",
                DefaultExt = ".pilotreq",
                Filter = "Pilot request (.pilotreq)|*.pilotreq"
            };

            // A null dialog result (no choice) is treated as cancel.
            bool result = saveReqFileDialog.ShowDialog() ?? false;

            if (!result)
                return;

            try
            {
                using (var dest = saveReqFileDialog.OpenFile())
                {
                    SaveRequest(dest, reqFile);
                }
            }
            catch (Exception e)
            {
                // Removes a partly written file and reports the stack trace.
                if (File.Exists(saveReqFileDialog.FileName))
                    File.Delete(saveReqFileDialog.FileName);
                MessageBox.Show(e.StackTrace, Resources.FailedToSaveRequest, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Takes ownership of dest and disposes it. The data is serialized to memory, reloaded into
        /// an XmlDocument with whitespace preserved, and saved from there into dest.
        /// </summary>
        public static void SaveRequest(Stream dest, LicenseData licenseData)
        {
            using (dest)
            {
                using (var memStream = new MemoryStream())
                {
                    licenseData.ToXml(memStream);
                    memStream.Position = 0;
                    var licenseDoc = new XmlDocument {PreserveWhitespace = true};
                    licenseDoc.Load(memStream);
                    licenseDoc.Save(dest);
                }
            }
        }

        private void OnDataChanged()
        {
            _isDataChanged = true;
            NotifyOfPropertyChange("CommercialType");
            NotifyOfPropertyChange("MonthCount");
            // MonthTitle has no setter of its own, so it is refreshed here after the flags change.
            NotifyOfPropertyChange("MonthTitle");
            OkCommand.RaiseCanExecuteChanged();
            SaveCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Checks run in order: an untouched form, a reported validation error, invalid
        /// organization info or a month count below 1 (zero included) each block submission.
        /// Product validation gets the trial flag.
        /// </summary>
        private bool CanSubmit()
        {
            if (!_isDataChanged)
                return false;
            if (_hasValidationError)
                return false;
            if (!OrgInfo.IsValid())
                return false;
            if (_monthCount < 1)
                return false;
            return _productsViewModel.Validate(_isTrial);
        }

        private void ClickOk()
        {
            var creator = new LicenseRequestCreator();
            var data = GenerateLicenseData();

            // The second argument is true for every type except Trial.
            creator.SendMailAsync(data, !_isTrial);
        }

        internal LicenseData GenerateLicenseData()
        {
            // When ProductsViewModel.IsTrial is set, only checked products go into the Request;
            // otherwise every listed product is included. A new Guid per call means saving and
            // mailing produce different Ids.
            var data = new LicenseData(Guid.NewGuid(), OrgInfo.Info,
                ProductsViewModel.IsTrial
                    ? new Request(
                        ProductsViewModel.Products.Where(p => p.IsChecked).Select(p => p.Product), _monthCount,
                        _isTrial, _isTemporary)
                    : new Request(ProductsViewModel.Products.Select(p => p.Product),
                        _monthCount, _isTrial, _isTemporary), _nonCommercialUsage);
            return data;
        }

        private void ReadExistedLicense(LicenseData licenseData)
        {
            var data = licenseData ?? new LicenseData();

            OrgInfo.Info = data.OrganizationInfo;
            // Assigned to the field directly, so no change notification fires here.
            _monthCount = 12;

            var license = data.License;

            if (_isTrial)
                ProductsViewModel.Hide();
            else
            {
                // A null license gives an empty product list.
                var products = license?.Products.ToList() ?? new List<Product>();
                ProductsViewModel.SetWorkplacesFromProducts(products);
            }
        }

        /// <summary>
        /// Write-only. Any assignment, even of the same value, re-runs OnDataChanged, so the
        /// commands reflect the error state.
        /// </summary>
        public bool HasValidationError
        {
            set
            {
                _hasValidationError = value;
                OnDataChanged();
            }
        }

        public string Error
        {
            // Assigned values are discarded.
            set { }
        }
    }
}
