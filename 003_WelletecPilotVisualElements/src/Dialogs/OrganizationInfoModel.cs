/*
 * Wraps an OrganizationInfo record for an editable dialog and exposes its name, INN, address and
 * contacts as properties that raise change notifications when written. It also holds an address
 * label that switches between trial and normal wording. Info must be assigned before any field
 * property is read or written, because each of them dereferences the current record. HasErrors
 * combines checks on the four fields with a validation flag that callers set.
 */
using Welletec.Pilot.LicenseCoreShared;
using System.Linq.Expressions;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;
using LocalizationResources = Welletec.Pilot.VisualElements.Properties.Resources;

namespace Welletec.Pilot.VisualElements.Dialogs
{
    public class OrganizationInfoModel : PropertyChangedBase, ISingleValidationErrorHandler
    {
        private OrganizationInfo _orgInfo;
        private string _organizationAddressLabel;
        private bool _hasValidationError;

        public OrganizationInfoModel()
        {
            // Runs the IsTrial setter so the label starts with the non-trial address text instead
            // of null.
            IsTrial = false;
        }
       
        /// <summary>
        /// Write-only: the flag is not stored anywhere; it only chooses which localized text
        /// OrganizationAddressLabel holds.
        /// </summary>
        public bool IsTrial
	    {
	        set
	        {
	            OrganizationAddressLabel = value ? LocalizationResources.OrganizationAddressTrial : LocalizationResources.OrganizationAddress;
	        }
	    }

        public OrganizationInfo Info
	    {
	        get { return _orgInfo; }
	        set
	        {
	            _orgInfo = value;
                // Refreshes after swapping the record, since every field property now reads from a
                // different object.
                Refresh();
	        }
	    }

        public string OrganizationName
        {
            get { return _orgInfo.Name; }
            set
            {
                _orgInfo.Name = value;
                NotifyOfPropertyChange(() => OrganizationName);
            }
        }

        public string OrganizationInn
        {
            get { return _orgInfo.Inn; }
            set
            {
                _orgInfo.Inn = value;
                NotifyOfPropertyChange(() => OrganizationInn);
            }
        }

        public string OrganizationAddress
        {
            get { return _orgInfo.Address; }
            set
            {
                _orgInfo.Address = value;
                NotifyOfPropertyChange(() => OrganizationAddress);
            }
        }

        public string OrganizationContacts
        {
            get { return _orgInfo.ContactInfo; }
            set
            {
                _orgInfo.ContactInfo = value;
                NotifyOfPropertyChange(() => OrganizationContacts);
            }
        }

        public string OrganizationAddressLabel
        {
            get { return _organizationAddressLabel; }
            set
            {
                _organizationAddressLabel = value;
                NotifyOfPropertyChange(() => OrganizationAddressLabel);
            }
        }

        public bool HasErrors()
        {
            // True when any of the four fields is null or empty, or when HasValidationError is
            // set; a name made only of spaces still counts as filled.
            return string.IsNullOrEmpty(OrganizationName) || string.IsNullOrEmpty(OrganizationInn)
                || string.IsNullOrEmpty(OrganizationAddress) || string.IsNullOrEmpty(OrganizationContacts) || _hasValidationError;
        }

        public bool HasValidationError
        {
            get { return _hasValidationError; }
            set
            {
                // Set by callers rather than computed here; HasErrors reads this backing field
                // alongside the four field checks.
                _hasValidationError = value;
                NotifyOfPropertyChange(() => HasValidationError);
            }
        }
        
        public string Error { get; set; }
    }
}
