/*
 * Takes over the find toolbar inside a WPF DocumentViewer through reflection. The constructor
 * reads the private toolbar, removes the handlers currently on its FindClicked event, and attaches
 * its own handler in their place. On each find click, the toolbar's search options are read by
 * reflection and passed to the viewer's text selection behavior. Only if that search returns false
 * are the saved original handlers called. As the search listener, it turns state updates into a
 * Header string with change notification, and shows a message box when the search reaches the end
 * of the document.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Printer.Common;
using Welletec.Pilot.XpsRender.TileRender;

namespace Welletec.Pilot.XpsRender.Viewer
{
    public interface IFindToolbarHeaderProvider
    {
        string Header { get; }
    }

    internal class FindToolbarWrapper : PropertyChangedBase, ITextSearchListener, IFindToolbarHeaderProvider
    {
        /// <summary>
        /// Resource table named ExceptionStringTable in DocumentViewer's assembly, read by
        /// ShowEndDocumentMessage for its search-complete texts.
        /// </summary>
        private static readonly ResourceManager ExceptionResources = new ResourceManager("ExceptionStringTable", typeof(DocumentViewer).Assembly);

        private readonly DocumentViewerEx _viewer;
        private readonly ToolBar _findToolbar;
        private string _header = Properties.Resources.Search;
        /// <summary>
        /// Original FindClicked handlers in invocation order, kept so the default search can still
        /// run as a fallback.
        /// </summary>
        private readonly List<Delegate> _defaultFindHandlers = new List<Delegate>();

        public FindToolbarWrapper(DocumentViewerEx viewer)
        {
            this._viewer = viewer;

            var field = typeof(DocumentViewer).GetField("_findToolbar",
                BindingFlags.NonPublic | BindingFlags.Instance);
            if (field == null)
            {
                throw new InvalidOperationException("DocumentViewer should have private _findToolbar field");
            }

            _findToolbar = (ToolBar)field.GetValue(_viewer);
            var findToolbarType = _findToolbar.GetType();
            // A field-like event has a backing field with the same name; reading that field gives
            // the multicast delegate whose invocation list is captured below.
            var findToolbarEvent = findToolbarType.GetField("FindClicked", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (findToolbarEvent == null)
            {
                throw new InvalidOperationException("FindToolbar should have FindClicked event");
            }

            var findToolbarEventInfo = findToolbarType.GetEvent("FindClicked");

            // Each handler is saved before it is removed, so a click reaches only the override
            // while the default behavior can still be replayed.
            foreach (var handler in ((Delegate)findToolbarEvent.GetValue(_findToolbar)).GetInvocationList())
            {
                _defaultFindHandlers.Add(handler);
                findToolbarEventInfo.RemoveEventHandler(_findToolbar, handler);
            }

            var overrideHandlerMethodInfo = typeof(FindToolbarWrapper).GetMethod(nameof(OnFindInvokedOverride), BindingFlags.NonPublic | BindingFlags.Instance);
            // The delegate is built for the event's own handler type, so OnFindInvokedOverride
            // must have a signature that binds to that type.
            var overrideHandlerDelegate = Delegate.CreateDelegate(findToolbarEventInfo.EventHandlerType, this, overrideHandlerMethodInfo);
            findToolbarEventInfo.AddEventHandler(_findToolbar, overrideHandlerDelegate);
        }

        public string Header
        {
            get { return _header; }
            private set
            {
                // Equal values return early, so repeated updates with the same text raise no
                // change event.
                if (value == _header)
                {
                    return;
                }

                _header = value;
                NotifyOfPropertyChange(nameof(Header));
            }
        }

        private void OnFindInvokedOverride(object sender, EventArgs e)
        {
            // The task is not awaited, so the click handler returns at once while the search goes
            // on asynchronously.
            FindInvokedOverrideAsync(sender, e);
            return;
        }

        private async Task FindInvokedOverrideAsync(object sender, EventArgs e)
        {
            // The search text is trimmed and the search always covers all pages.
            var request = new TextSearchRequest(
                SearchText.Trim(),
                MatchCase,
                MatchWholeWord,
                new AllPagesFilter());

            // True means the custom search handled the request; false falls through to the saved
            // default handlers with the original sender and arguments.
            if (await _viewer.TextSelectionBehavior.HandleSearch(
                request,
                SearchUp,
                false,
                this))
            {
                return;
            }

            foreach (var handler in _defaultFindHandlers)
            {
                handler.DynamicInvoke(sender, e);
            }
        }

        public string SearchText { get { return GetToolbarPropertyValue<string>(nameof(SearchText)); } }
        public bool SearchUp { get { return GetToolbarPropertyValue<bool>(nameof(SearchUp)); } }
        public bool MatchCase { get { return GetToolbarPropertyValue<bool>(nameof(MatchCase)); } }
        public bool MatchWholeWord { get { return GetToolbarPropertyValue<bool>(nameof(MatchWholeWord)); } }

        private T GetToolbarPropertyValue<T>(string name)
        {
            // If the toolbar has no public property with this name, the result is default(T): null
            // for SearchText and false for the flags.
            var property = _findToolbar.GetType().GetProperty(name);
            if (property == null)
            {
                return default(T);
            }

            return (T)property.GetValue(_findToolbar);
        }

        public void OnSearchStarted(TextSearchRequest request) { }

        public void UpdateSearchState(SearchState searchState, int? currentResultIndex, int? resultCount)
        {
            Header = GetHeaderText(searchState, currentResultIndex, resultCount);
        }

        private string GetHeaderText(SearchState searchState, int? currentResultIndex, int? resultCount)
        {
            switch (searchState)
            {
                case SearchState.None:
                    return Properties.Resources.Search;

                case SearchState.Searching:
                    return Properties.Resources.Searching;

                case SearchState.Found:
                    // The current index is zero-based but shown one-based, so index 2 of 5 gives
                    // "(3/5)". A missing value shows as "?".
                    var currentIndex = currentResultIndex.HasValue ? (currentResultIndex.Value + 1).ToString() : "?";
                    var totalCount = resultCount.HasValue ? resultCount.Value.ToString() : "?";
                    return string.Format(Properties.Resources.FoundFormatString, $"({currentIndex}/{totalCount})");

                default:
                    // Any state other than the three handled above throws.
                    throw new ArgumentOutOfRangeException(nameof(searchState));
            }
        }

        public void ShowEndDocumentMessage(string searchText, bool searchUp)
        {
            var resourceKey = searchUp ? "DocumentViewerSearchUpCompleteLabel" : "DocumentViewerSearchDownCompleteLabel";
            var text = ExceptionResources.GetString(resourceKey);
            // Fallback text used when the resource key is not found. The search text is formatted
            // into it only where the text has a placeholder.
            text = text ?? "No next search result";
            var message = string.Format(CultureInfo.CurrentCulture, text, searchText);
            MessageBox.Show(
                Application.Current.MainWindow,
                message,
                ExceptionResources.GetString("DocumentViewerSearchCompleteTitle"),
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        public void OnSearchFinished(IReadOnlyCollection<TextSearchResult> allResults) { }
    }
}
