/*
 * Backs the search tab of the document viewer: it holds the query, its options and a page range,
 * and starts a search through the viewer's text selection behavior. Search hands the request to
 * HandleSearch along with a dispatching wrapper around this object, so OnSearchStarted and
 * OnSearchFinished come back through the given dispatcher. Those callbacks fill the results,
 * highlight them and select the first. IsResultsMode switches between the query form and the
 * results, and leaving it clears the highlights. The search history is restored from settings at
 * construction and saved after every search.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Viewer;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Common;
using Welletec.Pilot.XpsRender.Printer.Common;
using Welletec.Pilot.XpsRender.Properties;
using Welletec.Pilot.XpsRender.TileRender;

namespace Welletec.Pilot.XpsRender.Search
{
	public class SearchTabViewModel : PropertyChangedBase, ICompactTabItem, IValidationErrorsHandler, ITextSearchListener, ISupportSettingsSerialization
    {
        /// <summary>
        /// Caps how many history entries are written to settings; the in-memory list itself is not
        /// trimmed.
        /// </summary>
        private const int MAX_HISTORY_SEARCHES = 10;
        private PrintPageRange _searchPageRangeSelection;
        private string _userPageRange;
        private bool _isResultsMode;
        private string _searchText;
	    private readonly ObservableCollection<string> _previousSearchTexts = new ObservableCollection<string>();
        /// <summary>
        /// Wraps this view model so that search callbacks are routed through the dispatcher passed
        /// to the constructor.
        /// </summary>
        private readonly DispatchingTextSearchListener _textSearchListener;
        private readonly DelegateCommand _searchCommand;
        private readonly DelegateCommand _newSearchCommand;
        private bool _matchCase;
        private bool _matchWholeWord;
        private bool _isSearching;
	    private ObservableCollection<Welletec.Pilot.XpsRender.TileRender.TextSearchResult> _searchResults;
        private string[] _searchWords;
	    private Welletec.Pilot.XpsRender.TileRender.TextSearchRequest _currentSearchRequest;
        private Welletec.Pilot.XpsRender.TileRender.TextSearchResult _selectedSearchResult;

        public SearchTabViewModel(XpsRenderViewModel xpsRenderViewModel, IContextThreadDispatcher dispatcher) 
        {
            XpsRenderViewModel = xpsRenderViewModel;
            _textSearchListener = new DispatchingTextSearchListener(dispatcher, this);

            Errors = new Dictionary<object, IList<string>>();
            _searchCommand = new DelegateCommand(Search, CanSearch);
            _newSearchCommand = new DelegateCommand(NewSearch);

            // Closing the highlights from the viewer, or loading another document, leaves results
            // mode, and that also clears the highlights.
            XpsRenderViewModel.SearchHighlightsCloseRequested += (s, e) => IsResultsMode = false;
            XpsRenderViewModel.OnDocumentLoaded += (s, e) => IsResultsMode = false;

            // Restores serialized settings, such as the search history, into this instance.
            SettingsSerializer.Current.Restore(this);
        }

        public string SearchText
        {
            get { return _searchText; }
            // Setting the text refreshes the search command's enabled state and rebuilds
            // SearchWords as a one-element array, or as null for empty text.
            set
            {
                _searchText = value;
                NotifyOfPropertyChange(() => SearchText);
                _searchCommand.RaiseCanExecuteChanged();
                SearchWords = !string.IsNullOrEmpty(SearchText) ? new[] { SearchText } : null;
            }
        }

        public string[] SearchWords
        {
            get { return _searchWords; }
            private set
            {
                // Arrays compare by reference and the setter always builds a new array, so this
                // check only skips a change from null to null.
                if (Equals(value, _searchWords)) return;
                _searchWords = value;
                NotifyOfPropertyChange(() => SearchWords);
            }
        }

        public bool MatchCase
        {
            get { return _matchCase; }
            set
            {
                if (value == _matchCase) return;
                _matchCase = value;
                NotifyOfPropertyChange(() => MatchCase);
            }
        }

        public bool MatchWholeWord
        {
            get { return _matchWholeWord; }
            set
            {
                if (value == _matchWholeWord) return;
                _matchWholeWord = value;
                NotifyOfPropertyChange(() => MatchWholeWord);
            }
        }

        public ObservableCollection<string> PreviousSearchTexts
        {
            get { return _previousSearchTexts; }
        }

        /// <summary>
        /// The settings form of the history. Reading it gives at most MAX_HISTORY_SEARCHES entries,
        /// newest first. Writing it replaces the history, treating null as empty and skipping empty
        /// strings.
        /// </summary>
        [SerializableSetting]
        public List<string> PreviousSearchTextsSerializable
        {
            get { return PreviousSearchTexts.Take(MAX_HISTORY_SEARCHES).ToList(); }
            set
            {
                PreviousSearchTexts.Clear();
                foreach (var text in value ?? new List<string>())
                {
                    if (!string.IsNullOrEmpty(text)) 
                        PreviousSearchTexts.Add(text);
                }
            }
        }

        public DelegateCommand SearchCommand
        {
            get { return _searchCommand; }
        }

        public DelegateCommand NewSearchCommand
        {
            get { return _newSearchCommand; }
        }

        public PrintPageRange SearchPageRangeSelection
        {
            get { return _searchPageRangeSelection; }
            set
            {
                _searchPageRangeSelection = value;
                NotifyOfPropertyChange(() => SearchPageRangeSelection);
            }
        }


        public string UserPageRange
        {
            get { return _userPageRange; }
            set
            {
                _userPageRange = value;
                NotifyOfPropertyChange(() => UserPageRange);
            }
        }

        public bool IsResultsMode
        {
            get { return _isResultsMode; }
            set
            {
                _isResultsMode = value;
                NotifyOfPropertyChange(() => IsResultsMode);
                // Leaving results mode clears the viewer's search highlights and its highlighted
                // text.
                if (!value) HideHighlights();
            }
        }

        public bool IsSearching
        {
            get { return _isSearching; }
            private set
            {
                if (value == _isSearching) return;
                _isSearching = value;
                NotifyOfPropertyChange(() => IsSearching);
            }
        }

        public XpsRenderViewModel XpsRenderViewModel { get; }

        public ImageSource Icon => Icons.Instance.SearchByTextIcon;

        public string Title => Resources.Search;

		public string CounterText => null;
        public bool IsCounterHighlighted => false;

		/// <summary>
		/// Builds a request from the current text, options and page filter, marks the tab as
		/// searching and starts the search with the dispatching listener; IsSearching is reset in
		/// OnSearchFinished.
		/// </summary>
		private void Search()
        {
            var textSelectionBehavior = XpsRenderViewModel.DocumentViewer.TextSelectionBehavior;
            var request = new TextSearchRequest(SearchText, MatchCase, MatchWholeWord, GetPageFilter());
            IsSearching = true;
            textSelectionBehavior.HandleSearch(request, false, true, _textSearchListener);

            
            // Puts the text at the front of the history unless it already is the newest entry, so
            // repeating a search adds no duplicate there; older duplicates remain.
            if(PreviousSearchTexts.FirstOrDefault() != SearchText)
                PreviousSearchTexts.Insert(0, SearchText);
            SettingsSerializer.Current.Save(this);
        }

        /// <summary>
        /// Turns the page range choice into a filter. The viewer page number is lowered by one for
        /// CurrentPageFilter, so viewing page 3 searches page index 2. Any other enum value throws
        /// NotSupportedException.
        /// </summary>
        private IPageFilter GetPageFilter()
        {
            switch (SearchPageRangeSelection)
            {
                case PrintPageRange.AllPages:
                    return new AllPagesFilter();
                case PrintPageRange.CurrentPage:
                    return new CurrentPageFilter(XpsRenderViewModel.DocumentViewer.ViewPageNumber - 1);
                case PrintPageRange.UserPages:
                    return new UserPageRangeFilter(UserPageRange, XpsRenderViewModel.PageCount);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Search is allowed only when there are no validation errors and the text is not empty.
        /// </summary>
        private bool CanSearch()
        {
            return (Errors == null || Errors.Count == 0) && !string.IsNullOrEmpty(SearchText);
        }

        private void NewSearch()
        {
            IsResultsMode = false;
        }

        public event EventHandler FocusRequested;

        /// <summary>
        /// Activating the tab shows the query form again and raises FocusRequested.
        /// </summary>
        public void Activate()
        {
            IsResultsMode = false;
            FocusRequested?.Invoke(this, EventArgs.Empty);
        }

        public Dictionary<object, IList<string>> Errors { get; set; }

        public TextSearchRequest CurrentSearchRequest
        {
            get { return _currentSearchRequest; }
            private set
            {
                if (Equals(value, _currentSearchRequest)) return;
                _currentSearchRequest = value;
                NotifyOfPropertyChange(() => CurrentSearchRequest);
            }
        }

        public TextSearchResult SelectedSearchResult
        {
            get { return _selectedSearchResult; }
            // Selecting a result scrolls the viewer to its page and selects its quad; clearing the
            // selection leaves the viewer as it is.
            set
            {
                if (Equals(value, _selectedSearchResult)) return;
                _selectedSearchResult = value;
                NotifyOfPropertyChange(() => SelectedSearchResult);

                if (value != null)
                    XpsRenderViewModel.DocumentViewer.TextSelectionBehavior.ScrollAndSelectText(value.PageIndex, value.Quad);
            }
        }

        public ObservableCollection<TextSearchResult> SearchResults
        {
            get { return _searchResults; }
            private set
            {
                if (Equals(value, _searchResults)) return;
                _searchResults = value;
                NotifyOfPropertyChange(() => SearchResults);
            }
        }

        private void HideHighlights()
        {
            XpsRenderViewModel.DocumentViewer?.TextSelectionBehavior.ClearSearchHighlights();
            XpsRenderViewModel.HighlightedSearchText = null;
        }

        /// <summary>
        /// Validation errors change CanSearch, so the command's enabled state is refreshed.
        /// </summary>
        public void OnErrorsChanged()
        {
            _searchCommand.RaiseCanExecuteChanged();
        }
        /// <summary>
        /// Copies the request's text and options back into the form so it matches the search being
        /// run. It then enters results mode, starts an empty result list and calls
        /// HighlightSearchResults with null, since no results exist yet.
        /// </summary>
        public void OnSearchStarted(TextSearchRequest request)
        {
            SearchText = request.Text;
            MatchCase = request.MatchCase;
            MatchWholeWord = request.MatchWholeWord;
            IsResultsMode = true;
            CurrentSearchRequest = request;
            SearchResults = new ObservableCollection<TextSearchResult>();
            XpsRenderViewModel.DocumentViewer.TextSelectionBehavior.HighlightSearchResults(null);
            XpsRenderViewModel.HighlightedSearchText = request.Text;
        }
        /// <summary>
        /// Results are stored even if results mode was left during the search, but they are
        /// highlighted, and the first one selected, only while the tab is still in results mode.
        /// </summary>
        public void OnSearchFinished(IReadOnlyCollection<TextSearchResult> allResults)
        {
            IsSearching = false;
            SearchResults = new ObservableCollection<TextSearchResult>(allResults);

            if (!IsResultsMode) return;
            XpsRenderViewModel.DocumentViewer.TextSelectionBehavior.HighlightSearchResults(SearchResults);
            SelectedSearchResult = SearchResults.FirstOrDefault();
        }

        #region empty methods for ITextSearchListener

        void ITextSearchListener.UpdateSearchState(SearchState searchState, int? currentResultIndex, int? resultCount)
        {
        }

        void ITextSearchListener.ShowEndDocumentMessage(string searchText, bool searchUp)
        {
        }

        #endregion

        /// <summary>
        /// Fixed key under which the settings serializer stores this tab.
        /// </summary>
        public string UniqueName => nameof(SearchTabViewModel);

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
        }

        /// <summary>
        /// Returns false for every value and version without changing the value.
        /// </summary>
        public bool Convert(ref object value, int version)
        {
            return false;
        }
    }
}
