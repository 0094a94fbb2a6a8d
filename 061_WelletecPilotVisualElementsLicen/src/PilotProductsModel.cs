/*
 * Holds the workplace counts for a fixed set of five license codes and exposes them to a bound
 * view with change notifications. Each count property reads and writes its entry in Products by
 * license code, so the list is the only store of the counts. MakeDefaultProducts rebuilds the list
 * with every count at zero, and the two Reset overloads start from it and then either hide the
 * model or show it and copy in given counts. Validate and ToString both walk the same list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Linq.Expressions;

using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.VisualElements;
using LocalizationResources = Welletec.Pilot.VisualElements.Properties.Resources;

namespace Welletec.Pilot.VisualElementsLicense
{
    public class PilotProductsModel : PropertyChangedBase, ISingleValidationErrorHandler
    {
        private bool _isVisible;
        private bool _hasValidationError;

        public PilotProductsModel()
        {
            IsVisible = true;
            MakeDefaultProducts();
        }

        /// <summary>
        /// Finds the entry by license code. The count getters rely on this always finding their
        /// code, which holds because Products is only ever replaced by the five-entry default list.
        /// </summary>
        private Product GetProduct(int licenseCode)
        {
            return Products.FirstOrDefault(p => p.LicenseCode == licenseCode);
        }

        /// <summary>
        /// Codes that are not in the list are silently ignored. The element is read, changed and
        /// stored back at the same index, so the update stays in the list whether Product is a
        /// value type or a reference type.
        /// </summary>
        private void SetProduct(int licenseCode, int workplaces)
        {
            int index = Products.FindIndex(p => p.LicenseCode == licenseCode);
            if (index != -1)
            {
                var product = Products[index];
                product.Workplaces = workplaces;
                Products[index] = product;
            }
        }

        public int PilotEnterpriseLicenseCount
        {
            get { return GetProduct(103).Workplaces; }
            set 
            { 
                SetProduct(103, value);
                NotifyOfPropertyChange(() => PilotEnterpriseLicenseCount);
            }
        }

        public int PilotIceLicenseCount
        {
            get { return GetProduct(100).Workplaces; }
            set
            {
                SetProduct(100, value);
                NotifyOfPropertyChange(() => PilotIceLicenseCount);
            }
        }

        public int PilotEcmLicenseCount
        {
            get { return GetProduct(101).Workplaces; }
            set
            {
                SetProduct(101, value);
                NotifyOfPropertyChange(() => PilotEcmLicenseCount);
            }
        }

        public int StorageLicenseCount
        {
            get { return GetProduct(102).Workplaces; }
            set
            {
                SetProduct(102, value);
                NotifyOfPropertyChange(() => StorageLicenseCount);
            }
        }

        public int RpmLicenseCount
        {
            get { return GetProduct(600).Workplaces; }
            set
            {
                SetProduct(600, value);
                NotifyOfPropertyChange(() => RpmLicenseCount);
            }
        }

        public List<Product> Products { get; private set; }

        public bool IsVisible
        {
            get { return _isVisible; }
            private set 
            {
                _isVisible = value;
                NotifyOfPropertyChange(() => IsVisible);
            }
        }

        /// <summary>
        /// Returns false while a validation error is flagged. Otherwise it needs at least one
        /// nonzero count, so a model with all five counts at zero is invalid.
        /// </summary>
        public bool Validate()
        {
            if (_hasValidationError) return false; // not valid
            return Products.Any(p => p.Workplaces != 0);
        }

        /// <summary>
        /// Fixes both the set of codes and their order. Reset(products) and ToString depend on this
        /// list.
        /// </summary>
        private void MakeDefaultProducts()
        {
            Products =
                new List<Product>
				{
					new Product(103, 0),
					new Product(100, 0),
					new Product(101, 0),
					new Product(102, 0),
					new Product(600, 0),
				};
        }

        /// <summary>
        /// Hides the model and zeroes all counts.
        /// </summary>
        public void Reset()
        {
            IsVisible = false;
            MakeDefaultProducts();
            Refresh();
        }

        /// <summary>
        /// Only codes already in the default list are copied, and codes the list does not name stay
        /// at zero. For example, passing (101, 5) and (999, 2) gives PilotEcmLicenseCount 5, drops
        /// 999, and leaves the rest at 0.
        /// </summary>
        public void Reset(List<Product> products)
        {
            IsVisible = true;
            MakeDefaultProducts();
            products.ForEach(p =>
                {
                    SetProduct(p.LicenseCode, p.Workplaces);
                });
            Refresh();
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            // Appends one line per product in list order, passing a newline, the product name and
            // the count to the localized AnswerProduct format.
            Products.ForEach(p => sb.Append(String.Format(LocalizationResources.AnswerProduct, Environment.NewLine, p.ProductName, p.Workplaces)));
            return sb.ToString();
        }

        public bool HasValidationError
        {
            get
            {
                return _hasValidationError;
            }
            set
            {
                _hasValidationError = value;
                NotifyOfPropertyChange(() => HasValidationError);
            }
        }

        public string Error 
        {
            get; set;
        }
    }
}
