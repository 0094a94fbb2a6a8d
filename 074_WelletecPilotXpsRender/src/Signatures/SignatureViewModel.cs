/*
 * Holds the signature rows for one document and works out what the panel shows from them each time
 * it is read. Loaders report rows through the listener methods, which may run on any thread;
 * Dispatch queues each change onto the context dispatcher when there is one, so _signatures is
 * changed there, and each change raises Signatures and HasRequests so bindings read the list
 * again. The filter, the sort state, the selection and the checked set sit beside the rows:
 * Signatures applies filter and sort to a fresh copy on every read, and the checked set and
 * selection refer to row objects matched by their equality.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Annotations;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.XpsRender.Signatures
{
    /// <summary>
    /// The signature panel of a document preview: the signature rows it is told of as the
    /// document's ISignaturesLoadedListener, the filter, sort, selection and checked rows on them,
    /// and the certificate of the selected row. Whether the document is read-only and signed is
    /// each subclass's own rule (038's create and edit mode models); SetIsReadOnly makes it
    /// read-only besides.
    /// </summary>
    public abstract class SignatureViewModel : PropertyChangedBase, ISignatureViewModel, ISignaturesLoadedListener, IDisposable
    {
        private readonly SignatureHandler _signatureHandler;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly DelegateCommand _showSelectedCertificateCommand;
        private readonly DelegateCommand<object> _sortCommand;
        private readonly List<SignatureDisplayParams> _signatures = new List<SignatureDisplayParams>();
        /// <summary>
        /// A set, so checking a row twice keeps one entry; it relies on the rows' Equals and
        /// GetHashCode, the same equality OnSignatureAdded and OnSignaturesLoaded use to match
        /// rows.
        /// </summary>
        private readonly HashSet<SignatureDisplayParams> _checkedSignatures = new HashSet<SignatureDisplayParams>();
        private IReadOnlyList<SignatureDisplayParams> _selectedSignatures = Array.Empty<SignatureDisplayParams>();
        /// <summary>
        /// Newest first by default: rows are ordered by SignDate descending until the user sorts.
        /// </summary>
        private SortStateS _sortState = new SortStateS(nameof(SignatureDisplayParams.SignDate), ListSortDirection.Descending);
        private IEnumerable<string> _searchWords = Enumerable.Empty<string>();
        private string _filter;
        private bool _isFiltrationResultEmpty;
        /// <summary>
        /// Set through SetIsReadOnly; it can only add to the subclass's IsReadOnly rule, never lift
        /// it.
        /// </summary>
        private bool _isReadOnlySet;
        private bool _isActual = true;

        protected SignatureViewModel(
            SignatureHandler signatureHandler,
            ILoadingChanger loadingChanger,
            XpsRenderType renderType,
            IAccessChecker accessChecker,
            ILongProcessDialogManager longProcessDialogManager,
            IAnnotationsProvider annotationsProvider,
            IExtensionsService extensionsService,
            IContextThreadDispatcher dispatcher,
            IClientCommandProvider commandProvider,
            IProjectionsRepository repository)
        {
            _signatureHandler = signatureHandler;
            _dispatcher = dispatcher;
            _showSelectedCertificateCommand = new DelegateCommand(ShowSelectedCertificate, CanShowSelectedCertificate);
            _sortCommand = new DelegateCommand<object>(Sort);
        }

        public abstract bool IsReadOnly { get; }

        public abstract bool IsSigned { get; }

        /// <summary>
        /// True when SetIsReadOnly(true) was called or when the subclass reports read-only.
        /// </summary>
        bool ISignatureViewModel.IsReadOnly()
        {
            return _isReadOnlySet || IsReadOnly;
        }

        /// <summary>
        /// True as soon as any row carries a signature request; it is worked out from the rows on
        /// each read, which is why every change to the list raises it.
        /// </summary>
        public bool HasRequests => _signatures.Any(s => s.SignatureRequest != null);

        /// <summary>
        /// Whether the panel shows the document's current version.
        /// </summary>
        public bool IsActual => _isActual;

        /// <summary>
        /// The rows the filter lets through, in the sort's order.
        /// </summary>
        public IEnumerable<SignatureDisplayParams> Signatures
        {
            get
            {
                // Without a filter every row is shown; otherwise FilterRule.Matches decides row by
                // row against the whole filter string, not against SearchWords.
                var shown = string.IsNullOrEmpty(_filter) ? _signatures : _signatures.Where(s => FilterRule.Matches(s, _filter));
                // The sort key is looked up by name on SignatureDisplayParams through reflection;
                // a null sort state, or a name with no such public property, leaves the rows in
                // the order they were loaded or added.
                var property = typeof(SignatureDisplayParams).GetProperty(_sortState?.PropertyName ?? string.Empty);
                if (property == null)
                    return shown.ToList();
                // Both branches end in ToList, so callers get a snapshot that later changes to the
                // rows don't alter.
                return _sortState.SortDirection == ListSortDirection.Ascending
                    ? shown.OrderBy(s => property.GetValue(s)).ToList()
                    : shown.OrderByDescending(s => property.GetValue(s)).ToList();
            }
        }

        /// <summary>
        /// The rows the user checked to be signed.
        /// </summary>
        public IReadOnlyCollection<SignatureDisplayParams> CheckedSignatures => _checkedSignatures.ToList();

        public IReadOnlyList<SignatureDisplayParams> SelectedSignatures => _selectedSignatures;

        public ICommand ShowSelectedCertificateCommand => _showSelectedCertificateCommand;

        public ICommand SortCommand => _sortCommand;

        public SortStateS SortState
        {
            get => _sortState;
            set
            {
                _sortState = value;
                NotifyOfPropertyChange(nameof(SortState));
                NotifyOfPropertyChange(nameof(Signatures));
            }
        }

        public string Filter
        {
            get => _filter;
            set
            {
                _filter = value;
                // Splits on spaces and drops empty pieces: "  red  seal " gives ["red", "seal"],
                // and a blank filter gives no words.
                SearchWords = string.IsNullOrWhiteSpace(value)
                    ? Enumerable.Empty<string>()
                    : value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // Runs after _filter is stored, so Signatures already applies the new filter; it
                // is true only when there are rows and none passes, so a panel with no rows at all
                // doesn't count as an empty search result.
                IsFiltrationResultEmpty = _signatures.Count > 0 && !Signatures.Any();
                NotifyOfPropertyChange(nameof(Filter));
                NotifyOfPropertyChange(nameof(Signatures));
            }
        }

        public IFilterRule FilterRule { get; } = new SignatureFilterRule();

        public bool IsFiltrationResultEmpty
        {
            get => _isFiltrationResultEmpty;
            set
            {
                _isFiltrationResultEmpty = value;
                NotifyOfPropertyChange(nameof(IsFiltrationResultEmpty));
            }
        }

        public IEnumerable<string> SearchWords
        {
            get => _searchWords;
            set
            {
                _searchWords = value;
                NotifyOfPropertyChange(nameof(SearchWords));
            }
        }

        public void OnSignatureCheckBoxClicked()
        {
            NotifyOfPropertyChange(nameof(CheckedSignatures));
        }

        /// <summary>
        /// Checks the selected rows, or unchecks them when all of them are checked already.
        /// </summary>
        public void CheckSelectedSignatures()
        {
            if (_selectedSignatures.Count == 0)
                return;
            // Toggle rule: with {A, B} selected and only {A} checked, not all are checked, so both
            // get checked; a second call finds both checked and unchecks both.
            if (_selectedSignatures.All(_checkedSignatures.Contains))
                _checkedSignatures.ExceptWith(_selectedSignatures);
            else
                _checkedSignatures.UnionWith(_selectedSignatures);
            OnSignatureCheckBoxClicked();
        }

        public void SelectionChanged(IReadOnlyList<SignatureDisplayParams> selectedItems)
        {
            // A null selection is kept as an empty list, so Count and indexing elsewhere never
            // meet null.
            _selectedSignatures = selectedItems ?? Array.Empty<SignatureDisplayParams>();
            NotifyOfPropertyChange(nameof(SelectedSignatures));
            // The certificate command's enabled state depends on the selection, so it is
            // re-evaluated on every change.
            _showSelectedCertificateCommand.RaiseCanExecuteChanged();
        }

        public bool CanShowSelectedCertificate()
        {
            // Only a single selected row that has a certificate can be shown; selecting two rows
            // disables the command.
            return _selectedSignatures.Count == 1 && _selectedSignatures[0].ObsoleteCertificate != null;
        }

        /// <summary>
        /// Opens the selected row's certificate in the system's certificate viewer.
        /// </summary>
        public void ShowSelectedCertificate()
        {
            if (!CanShowSelectedCertificate())
                return;
            // The file is named after the row's SignId in the temp folder and is overwritten if it
            // is already there; the shell then opens it with whatever handles .cer files.
            var path = Path.Combine(Path.GetTempPath(), _selectedSignatures[0].SignId + ".cer");
            File.WriteAllBytes(path, _selectedSignatures[0].ObsoleteCertificate.Export(X509ContentType.Cert));
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }

        /// <summary>
        /// The rows are read anew by whoever loads them into this listener; the rows shown are
        /// marked as being checked until they come.
        /// </summary>
        public void ReadAndCheckSignatures()
        {
            // Only rows whose IsSigned is true are marked; the others keep their state.
            foreach (var signature in _signatures.Where(s => s.IsSigned))
                signature.IsChecking = true;
            // The notification goes through Dispatch so it reaches bindings on the dispatcher's
            // thread.
            Dispatch(() => NotifyOfPropertyChange(nameof(Signatures)));
        }

        /// <summary>
        /// What is signed is prepared by the signature builder of the document's factory; none is
        /// handed to this model, so there is nothing to prepare here.
        /// </summary>
        public void CreateStreamForSigning(DocumentContext context)
        {
        }

        public void SetActual(bool isActual)
        {
            _isActual = isActual;
            NotifyOfPropertyChange(nameof(IsActual));
        }

        public void SetIsReadOnly(bool readOnly)
        {
            _isReadOnlySet = readOnly;
        }

        public void Clear()
        {
            _signatures.Clear();
            _checkedSignatures.Clear();
            _selectedSignatures = Array.Empty<SignatureDisplayParams>();
            IsFiltrationResultEmpty = false;
            NotifyOfPropertyChange(nameof(Signatures));
            NotifyOfPropertyChange(nameof(SelectedSignatures));
            NotifyOfPropertyChange(nameof(HasRequests));
        }

        #region ISignaturesLoadedListener

        public void OnSignaturesLoaded(IReadOnlyList<SignatureDisplayParams> signatures)
        {
            Dispatch(() =>
            {
                _signatures.Clear();
                _signatures.AddRange(signatures);
                // Checks survive a reload only for rows that are still present by equality; checks
                // on rows that vanished are dropped.
                _checkedSignatures.IntersectWith(_signatures);
                NotifyOfPropertyChange(nameof(Signatures));
                NotifyOfPropertyChange(nameof(HasRequests));
            });
        }

        /// <summary>
        /// A row standing already (same request) takes the new row's values.
        /// </summary>
        public void OnSignatureAdded(SignatureDisplayParams signatureDisplayParams)
        {
            Dispatch(() =>
            {
                // Matched by Equals; updating the existing object in place keeps it in the checked
                // set and the selection instead of adding a second row.
                var existing = _signatures.FirstOrDefault(s => s.Equals(signatureDisplayParams));
                if (existing != null)
                    existing.Assign(signatureDisplayParams);
                else
                    _signatures.Add(signatureDisplayParams);
                NotifyOfPropertyChange(nameof(Signatures));
                NotifyOfPropertyChange(nameof(HasRequests));
            });
        }

        public void ErrorSignatureLoad()
        {
            Dispatch(() =>
            {
                _signatures.Clear();
                NotifyOfPropertyChange(nameof(Signatures));
                NotifyOfPropertyChange(nameof(HasRequests));
            });
        }

        #endregion

        public void Dispose()
        {
            _signatureHandler?.Dispose();
        }

        private void Sort(object parameter)
        {
            var propertyName = parameter as string;
            if (string.IsNullOrEmpty(propertyName))
                return;
            // A click on the column already sorted ascending flips it to descending, and any other
            // click sorts ascending: from the initial SignDate descending, a click on SignDate
            // gives ascending, and a click on another column gives ascending on that column.
            var direction = _sortState != null && _sortState.PropertyName == propertyName && _sortState.SortDirection == ListSortDirection.Ascending
                ? ListSortDirection.Descending
                : ListSortDirection.Ascending;
            // Going through the SortState setter raises both SortState and Signatures.
            SortState = new SortStateS(propertyName, direction);
        }

        private void Dispatch(Action action)
        {
            // With no dispatcher the action runs at once on the calling thread.
            if (_dispatcher == null)
            {
                action();
                return;
            }

            // BeginInvoke queues the action and returns, so the rows and notifications change only
            // after the listener method has returned.
            _dispatcher.BeginInvoke(action);
        }
    }
}
