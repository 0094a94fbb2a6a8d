/*
 * Edits the table that maps account fields to Active Directory attribute names. The constructor
 * loads the current table from the domains provider into seven bindable string properties. It then
 * passes the instance to the settings serializer's Restore, so any value that call assigns
 * replaces the loaded one. Submit copies all seven values into a new mapping, hands it to the
 * provider and calls CloseView(true). The submit command is enabled only while the account name
 * and full name are non-empty, and that state is re-checked only when OnDataChanged is called.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using System.Collections.Generic;

namespace Welletec.Pilot.MyAdmin
{
    public class AdAttributeSettingsViewModel : PropertyChangedBase, ISupportSettingsSerialization
    {
        private readonly IDomainsProvider _domainsProvider;
        private string _accountName;
        private string _fullName;
        private string _displayName;
        private string _phone;
        private string _accountLock;
        private string _mail;
        private string _distinguishedName;

        public AdAttributeSettingsViewModel(IDomainsProvider domainsProvider)
        {
            _domainsProvider = domainsProvider;

            var attr = _domainsProvider.GetActiveDirectoryAttributesMapping();

            AccountName = attr.AccountName;
            FullName = attr.FullName;
            DisplayName = attr.DisplayName;
            DistinguishedName = attr.DistinguishedName;
            Mail = attr.Mail;
            Phone = attr.Phone;
            AccountLock = attr.AccountLock;

            SubmitCommand = new DelegateCommand(Submit, CanSubmit);

            // Runs after the provider values and SubmitCommand are set, so anything it assigns
            // overrides the loaded mapping.
            SettingsSerializer.Current.Restore(this);
        }

        public DelegateCommand SubmitCommand { get; }

        /// <summary>
        /// A null or empty account name or full name disables submit; the other five may be empty.
        /// For example, AccountName "x" with FullName "" gives false.
        /// </summary>
        private bool CanSubmit()
        {
            return !string.IsNullOrEmpty(AccountName)
                   && !string.IsNullOrEmpty(FullName);
        }

        private void Submit()
        {
            // Every field is copied as it stands, including null or empty ones, so the provider
            // receives the whole table rather than only the changed entries.
            var attr = new ActiveDirectoryAttributesMapping
            { AccountName = AccountName, FullName = FullName, DisplayName = DisplayName, DistinguishedName = DistinguishedName, Mail = Mail, Phone = Phone, AccountLock = AccountLock };

            _domainsProvider.SetActiveDirectoryAttributesMapping(attr);

            CloseView(true);
        }

        public string AccountName
        {
            get => _accountName;
            // The setters raise change notifications only for their own property and do not
            // refresh SubmitCommand, so its enabled state lags until OnDataChanged runs.
            set
            {
                _accountName = value;
                NotifyOfPropertyChange(nameof(AccountName));
            }
        }

        public string FullName
        {
            get => _fullName;
            set
            {
                _fullName = value;
                NotifyOfPropertyChange(nameof(FullName));
            }
        }

        public string DisplayName
        {
            get => _displayName;
            set
            {
                _displayName = value;
                NotifyOfPropertyChange(nameof(DisplayName));
            }
        }

        public string DistinguishedName
        {
            get => _distinguishedName;
            set
            {
                _distinguishedName = value;
                NotifyOfPropertyChange(nameof(DistinguishedName));
            }
        }
        public string Mail
        {
            get => _mail;
            set
            {
                _mail = value;
                NotifyOfPropertyChange(nameof(Mail));
            }
        }

        public string Phone
        {
            get => _phone;
            set
            {
                _phone = value;
                NotifyOfPropertyChange(nameof(Phone));
            }
        }

        public string AccountLock
        {
            get => _accountLock;
            set
            {
                _accountLock = value;
                NotifyOfPropertyChange(nameof(AccountLock));
            }
        }


        /// <summary>
        /// Fixed key that identifies this instance to the settings serializer.
        /// </summary>
        public string UniqueName => "AD attributes";


        public void OnDataChanged()
        {
            // Makes the command re-run CanSubmit against the current values.
            SubmitCommand.RaiseCanExecuteChanged();
        }
        /// <summary>
        /// Adds no entries, so the dictionary is left as given.
        /// </summary>
        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
        }

        public bool Convert(ref object value, int version)
        {
            // Reports that no stored value was converted, whatever the version.
            return false;
        }
    }
}
