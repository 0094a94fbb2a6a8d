/*
 * Runs a geometry search over drawings and pages through the results. The user builds a list of
 * line items, and the search command joins them into a text pattern and sends a paged request to
 * the repository. Results come back through UpdateSearchResult and become thumbnails. Each request
 * gets a fresh id, and replies carrying any other id are dropped. The page counter advances after
 * each request, and load-more sends the next page with the same pattern and settings. A negative
 * Total in a reply is treated as an error code that sets status flags instead of adding results.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Theme;
using Welletec.Pilot.VisualElements.Controls.Windows;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.Client.Controls
{
    public class DraftSearchViewModel : PropertyChangedBase, ITitleProvider, IGeometrySearchListener
    {
        /// <summary>
        /// Negative values that a result's Total field carries in place of a count;
        /// HandleSearchError compares the reply against these.
        /// </summary>
        private const int DraftSearchUnavailableErrorCode = -1;
        private const int InternalServerErrorCode = -2;

        private ObservableCollection<LineItem> _lines;
        private ObservableCollection<ThumbnailItem> _thumbnails = new ObservableCollection<ThumbnailItem>();
        private readonly IContext _context;
        private readonly IDialogService _dialogService;
        
        private readonly DelegateCommand _clearCommand;
        private readonly DelegateCommand _searchCommand;
        private readonly DelegateCommand _navigateToItemCommand;
        private readonly DelegateCommand _showPropertiesCommand;
        private readonly DelegateCommand _loadMoreCommand;
        private readonly DelegateCommand _navigateToSourceItemCommand;
        
        private bool _inProccess;
        /// <summary>
        /// Id of the most recent request; UpdateSearchResult ignores replies with any other
        /// definition id, so a late reply to an earlier request cannot add thumbnails.
        /// </summary>
        private Guid _searchId;
        /// <summary>
        /// Zero-based index of the next page to request; StartSearch sends it and then increments
        /// it, so after the first request it is 1.
        /// </summary>
        private int _pageIndex;
        private ThumbnailItem _selectedItem;
        private int _total;
        /// <summary>
        /// Sent with every request together with _allowRotate and _pageSize: a tolerance of 15 and
        /// pages of 30 results unless changed.
        /// </summary>
        private byte _angularTolerance = 15;
        private bool _allowRotate = true;
        private byte _pageSize = 30;
        /// <summary>
        /// Number of pages implied by the last reported Total; recomputed after each successful
        /// reply.
        /// </summary>
        private int _pagesCount;
        private bool _canLoadMore = true;
        private bool _darftSearchUnavailable;
        private bool _searchServerInternalError;

        public DraftSearchViewModel(IContext context, IDialogService dialogService)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (dialogService == null)
            {
                throw new ArgumentNullException("dialogService");
            }
            
            _context = context;
            _dialogService = dialogService;
            _lines = new ObservableCollection<LineItem>();
            // Search is enabled only while there are lines, so every change to the collection has
            // to re-query the command's CanExecute.
            _lines.CollectionChanged += LinesOnCollectionChanged;
            _clearCommand = new DelegateCommand(Clear);
            _searchCommand = new DelegateCommand(Search, CanSearch);
            _navigateToItemCommand = new DelegateCommand(NavigateToItem, CanNavigate);
            _navigateToSourceItemCommand = new DelegateCommand(NavigateToSourceItem, CanNavigateToSource);
            _loadMoreCommand = new DelegateCommand(LoadMoreResults, () => CanLoadMore);
            _showPropertiesCommand = new DelegateCommand(ShowProperties, CanShowProperties) { Caption = Properties.Resources.MenuProperties };
        }

        public string Title => Properties.Resources.GeometrySearchTitle;
        public byte AngularTolerance
        {
            get => _angularTolerance;
            set => _angularTolerance = value;
        }

        public bool AllowRotate
        {
            get => _allowRotate;
            set => _allowRotate = value;
        }

        public ObservableCollection<LineItem> Lines
        {
            get => _lines;
            set => _lines = value;
        }

        public ObservableCollection<ThumbnailItem> Thumbnails
        {
            get => _thumbnails;
            set
            {
                _thumbnails = value;
                NotifyOfPropertyChange(nameof(Thumbnails));
            }
        }
        
        public ICommand ClearCommand => _clearCommand;
        public ICommand SearchCommand => _searchCommand;
        public ICommand NavigateToItemCommand => _navigateToItemCommand;
        public ICommand NavigateToSourceItemCommand => _navigateToSourceItemCommand;
        public ICommand ShowPropertiesCommand => _showPropertiesCommand;

        public event EventHandler<ObjectEventArgs> NavigateToItemClicked;
        public event EventHandler<ObjectEventArgs> NavigateToSourceItemClicked;
        public event EventHandler<ObjectEventArgs> SelectionChanged;

        public bool InProccess
        {
            get => _inProccess;
            set
            {
                _inProccess = value;
                NotifyOfPropertyChange(nameof(InProccess));
            }
        }

        /// <summary>
        /// Changing the selection refreshes the three commands that need a selected item and raises
        /// SelectionChanged with the item's storage object and point, or with two nulls when the
        /// selection is cleared.
        /// </summary>
        public ThumbnailItem SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                NotifyOfPropertyChange(nameof(SelectedItem));
                _showPropertiesCommand.RaiseCanExecuteChanged();
                _navigateToItemCommand.RaiseCanExecuteChanged();
                _navigateToSourceItemCommand.RaiseCanExecuteChanged();
                SelectionChanged?.Invoke(this, _selectedItem != null
                    ? new ObjectEventArgs(_selectedItem.StorageItem, _selectedItem.Point)
                    : new ObjectEventArgs(null, null));
            }
        }
        
        public int Total
        {
            get => _total;
            set
            {
                _total = value;
                NotifyOfPropertyChange(nameof(Total));
            }
        }

        public bool DarftSearchUnavailable
        {
            get => _darftSearchUnavailable;
            set
            {
                _darftSearchUnavailable = value;
                NotifyOfPropertyChange(nameof(DarftSearchUnavailable));
            }
        }
        
        public bool SearchServerInternalError
        {
            get => _searchServerInternalError;
            set
            {
                _searchServerInternalError = value;
                NotifyOfPropertyChange(nameof(SearchServerInternalError));
            }
        }

        public bool CanLoadMore
        {
            get => _canLoadMore;
            set
            {
                _canLoadMore = value;
                NotifyOfPropertyChange(nameof(CanLoadMore));
            }
        }

        public ICommand LoadMoreCommand => _loadMoreCommand;

        /// <summary>
        /// Empties the pattern lines and resets the results; the CollectionChanged raised by the
        /// clear disables the search command.
        /// </summary>
        private void Clear()
        {
            _lines.Clear();
            InitializeSearch();
        }

        private bool CanSearch()
        {
            return _lines.Count > 0;
        }

        /// <summary>
        /// Resets first so a new search starts at page 0 with an empty thumbnail list instead of
        /// appending to earlier results.
        /// </summary>
        private void Search()
        {
            InitializeSearch();
            StartSearch();
        }

        private void InitializeSearch()
        {
            // A new collection is assigned through the property so bound views pick it up;
            // UpdateSearchResult appends to whichever collection is current.
            Thumbnails = new ObservableCollection<ThumbnailItem>();
            _pageIndex = 0;
            _pagesCount = 0;
            Total = 0;
            InProccess = false;
        }
        
        /// <summary>
        /// Handles one batch of results; each result carries an object id, an XPS thumbnail, the
        /// top-left point of the match and the Total for the whole search.
        /// </summary>
        public void UpdateSearchResult(Guid searchDefinitionId, IEnumerable<INGeometrySearchResultInfo> found)
        {
            if (_searchId != searchDefinitionId)
            {
                return;
            }
            
            var repository = _context.GetRepository();
            var foundList = found.ToList();
            int total = 0;
            // The first result with a negative Total stops processing; thumbnails already added
            // from this batch stay in the list.
            foreach (var data in foundList.ToList())
            {
                if (data.Total < 0)
                {
                    HandleSearchError(data.Total);
                    return; 
                }

                // Every result reports the overall match count, so the last one processed sets
                // Total.
                total = data.Total;
                var item = repository.GetObject(data.ObjectId);
                // Each thumbnail is rendered at 200 by 200, and the converter's page size after
                // rendering is stored in the NodePoint together with the match coordinates.
                var converter = new XpsByteArrayToImageConverter() {Height = 200, Width = 200};
                BitmapSource icon = converter.ByteArrayToImage(data.Thumbnail);
                _thumbnails.Add(new ThumbnailItem(icon, item, new NodePoint(data.LeftUpX, data.LeftUpY, converter.PageWidth, converter.PageHeight), repository, _dialogService.UiThreadDispatcher));
            }

            DarftSearchUnavailable = false;
            Total = total;
            InProccess = false;
            // Example: Total 65 with page size 30 gives 3 pages; after the first request
            // _pageIndex is 1, so CanLoadMore becomes true. An empty batch leaves Total 0, which
            // gives 0 pages and false.
            _pagesCount = GetPageCount();
            CanLoadMore = _pagesCount >= _pageIndex;
        }

        /// <summary>
        /// Code -1 sets DarftSearchUnavailable and -2 sets SearchServerInternalError; for any
        /// negative code, DarftSearchUnavailable ends up true, the busy flag is cleared and loading
        /// more is turned off.
        /// </summary>
        private void HandleSearchError(int errorCode)
        {
            if (errorCode == DraftSearchUnavailableErrorCode)
            {
                DarftSearchUnavailable = true;
            }

            if (errorCode == InternalServerErrorCode)
            {
                SearchServerInternalError = true;
            }

            DarftSearchUnavailable = true;
            InProccess = false;
            CanLoadMore = false;
        }
        
        /// <summary>
        /// Ceiling division of Total by the page size: 65 / 30 is 2 with remainder 5, so 3 pages;
        /// 60 gives exactly 2, and 0 gives 0.
        /// </summary>
        private int GetPageCount()
        {
            int pagesCount = Total / _pageSize;
            if (Total % _pageSize > 0)
            {
                pagesCount++;
            }

            return pagesCount;
        }
        
        private bool CanShowProperties()
        {
            return _selectedItem != null;
        }

        /// <summary>
        /// Depends on CanShowProperties having required a selected item.
        /// </summary>
        private void ShowProperties()
        {
            var selected = _selectedItem.StorageItem;
            _dialogService.ShowObjectPropertiesDialog(selected, true);
        }
        
        private bool CanNavigate()
        {
            return _selectedItem != null;
        }

        /// <summary>
        /// Raised with the selected item's object and point; CanNavigate keeps this unreachable
        /// without a selection.
        /// </summary>
        private void NavigateToItem()
        {
            if (NavigateToItemClicked != null)
                NavigateToItemClicked(this, new ObjectEventArgs(_selectedItem.StorageItem, _selectedItem.Point));
        }

        /// <summary>
        /// Does nothing once the page index has reached the page count. Otherwise it turns loading
        /// more off until the reply arrives and UpdateSearchResult recomputes it.
        /// </summary>
        private void LoadMoreResults()
        {
            if (_pagesCount <= _pageIndex)
            {
                return;
            }

            CanLoadMore = false;
            StartSearch();
        }

        /// <summary>
        /// Each line's text form becomes one line of the pattern. A new id is created for every
        /// request, including load-more pages, so only the reply to this request is accepted.
        /// </summary>
        private void StartSearch()
        {
            InProccess = true;
            StringBuilder builder = new StringBuilder();
            foreach (var line in Lines)
            {
                builder.AppendLine(line.ToString());
            }

            _searchId = Guid.NewGuid();
            var definition = new DGeometrySearchDefinition
            {
                Id = _searchId,
                SearchPattern = builder.ToString(),
                AllowRotate = _allowRotate,
                AngularTolerance = _angularTolerance,
                PageIndex = _pageIndex,
                PageSize = _pageSize
            };
            // The listener handed to the repository wraps this view model together with the
            // UI-thread dispatcher taken from the dialog service.
            _context.GetRepository().GeometrySearch(definition, new DispatchingGeometrySearchListener(_dialogService.UiThreadDispatcher, this));
            // The index is advanced right after sending, so the next load-more asks for the
            // following page.
            _pageIndex++;
        }
        
        /// <summary>
        /// Enabled only when the selected object has at least one relation of type SourceFiles.
        /// </summary>
        private bool CanNavigateToSource()
        {
            if (_selectedItem != null)
            {
                return _selectedItem.StorageItem.Relations.Any(x => x.Type == RelationType.SourceFiles);
            }

            return false;
        }
        
        private void NavigateToSourceItem()
        {
            NavigateToSourceItemClicked?.Invoke(this, new ObjectEventArgs(_selectedItem.StorageItem, _selectedItem.Point));
        }
        
        private void LinesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            _searchCommand.RaiseCanExecuteChanged();
        }
    }
}
