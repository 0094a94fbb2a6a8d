/*
 * Backs the certificate selection dialog: each supplied certificate is wrapped in a
 * CertificateViewModel that shows the CN part of its subject and issuer plus its validity range,
 * and the wrappers are exposed through a view sorted by Subject. The view reports the current
 * selection through SelectedItems, and the OK command is enabled only while exactly one
 * certificate is selected. Executing the command itself does nothing; the selected certificate
 * stays reachable through the selection and each wrapper's Source.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Data;
using Welletec.Pilot.SDK;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.XpsRender.Properties;

namespace Welletec.Pilot.XpsRender.Signatures.Dialogs
{
    class CertificateViewModel
    {
        private ICertificate _certificate;
        /// <summary>
        /// One pattern shared by all wrappers, built once in CertificateSelectionViewModel.
        /// </summary>
        private Regex _cnRegex;

        public CertificateViewModel(ICertificate certificate, Regex cnRegex)
        {
            _certificate = certificate;
            _cnRegex = cnRegex;
        }

        public string Issuer
        {
            get { return GetCNPart(_certificate.Issuer); }
        }

        public string Subject
        {
            get { return GetCNPart(_certificate.Subject); }
        }

        public System.DateTime ValidFrom
        {
            get { return _certificate.ValidFromDate; }
        }

        public System.DateTime ValidTo
        {
            get { return _certificate.ValidToDate; }
        }

        public ICertificate Source
        {
            get { return _certificate; }
        }

        public string ValidSpan
        {
            // The dd.MM.yyyy format drops the time, so both dates show only day, month and year.
            get { return string.Format(Resources.Valid, DateToString(_certificate.ValidFromDate), DateToString(_certificate.ValidToDate.Date)); }
        }

        private static string DateToString(System.DateTime dateTime)
        {
            return dateTime.ToString("dd.MM.yyyy");
        }

        /// <summary>
        /// Returns the value of the first CN component of a distinguished name, with surrounding
        /// quotes removed; null or empty input gives an empty string.
        /// </summary>
        private string GetCNPart(string subjectName)
        {
            if (string.IsNullOrEmpty(subjectName))
            {
                return string.Empty;
            }

            MatchCollection matches = _cnRegex.Matches(subjectName);
            if (matches.Count == 0)
            {
                // A name without a CN component is shown unchanged.
                return subjectName;
            }

            // Takes the first match and the text after its first '='; for "CN=Test User, O=Org"
            // the match is "CN=Test User" and the result "Test User".
            string subStr = matches[0].Value.Split('=')[1];
            return EscapeQuetes(subStr);
        }

        private string EscapeQuetes(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            // Strings shorter than three characters are returned as is, so a bare pair of quotes
            // stays "".
            if (text.Length < 3)
            {
                return text;
            }

            // Strips one surrounding pair of quotes, then collapses doubled quotes: "A ""B"""
            // becomes A "B".
            if (text[0] == '\"' && text[text.Length - 1] == '\"')
            {
                text = text.Substring(1, text.Length - 2);
            }

            return text.Replace("\"\"", "\"");
        }
    }

    class CertificateSelectionViewModel : PropertyChangedBase
    {
        private readonly ObservableCollection<CertificateViewModel> _certificates = new ObservableCollection<CertificateViewModel>();
        private readonly CollectionViewSource _certificatesView;
        private readonly DelegateCommand _okCommand;
        private IList<CertificateViewModel> _selectedItems;

        public CertificateSelectionViewModel(IEnumerable<ICertificate> certificates)
        {
            _okCommand = new DelegateCommand(() => { }, CanExecuteSelectCommand);

            // Matches CN or cn, an equals sign and the text up to the next comma or newline.
            var cnRegex = new Regex("(?:CN|cn)=([^\\n,]+)");
            foreach (var certificate in certificates)
            {
                _certificates.Add(new CertificateViewModel(certificate, cnRegex));
            }

            _certificatesView = new CollectionViewSource { Source = _certificates };
            // Sorting applies only to the view; _certificates keeps the order in which
            // certificates were supplied.
            _certificatesView.SortDescriptions.Add(new SortDescription("Subject", ListSortDirection.Ascending));
        }

        private bool CanExecuteSelectCommand()
        {
            // A null selection, an empty one or several selected items all disable OK.
            return _selectedItems != null && _selectedItems.Count == 1;
        }

        public CollectionViewSource Certificates
        {
            get { return _certificatesView; }
        }

        public DelegateCommand OkCommand
        {
            get { return _okCommand; }
        }

        public IList SelectedItems
        {
            get { return (IList)_selectedItems; }
            set
            {
                // A typed copy is kept, so later changes to the list the view passed in do not
                // alter it; Cast throws if any item is not a CertificateViewModel.
                _selectedItems = value == null ? null : value.Cast<CertificateViewModel>().ToList();
                // Re-evaluates CanExecuteSelectCommand so the OK button follows the selection
                // count.
                OkCommand.RaiseCanExecuteChanged();
            }
        }
    }
}
