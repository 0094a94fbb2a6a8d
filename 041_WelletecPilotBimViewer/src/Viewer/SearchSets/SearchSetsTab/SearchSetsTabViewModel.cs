/*
 * Presents the search sets sidebar tab. It creates and owns a SearchSetsSideBarViewModel and
 * supplies the tab's id, title, icon and visibility. Selection changes refresh the browser's
 * commands, and InitAsync initializes the browser for a coordination model before re-announcing
 * the title and icon.
 */
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.Bim.SDK.ModelTab.SidebarTab;
using Welletec.Pilot.Bim.Search.SDK;
using Welletec.Pilot.BimViewer.Controls.Themes;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data.DataUpdateService;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel;
using Welletec.Pilot.SDK;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using Welletec.Pilot.Theme.Tools;

namespace Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchSetsTab
{
    public class SearchSetsTabViewModel : PropertyChangedBase, ICompactTabItem, ISidebarTab
    {
        private bool _isSelected;
        private bool _isVisible = true;

        public SearchSetsTabViewModel(IObjectsRepository repository, 
            IObjectModifier modifier,
            IDialogService dialogService,
            IUpdateDataService updateDataService,
            ISearchItemsService searchItemsService,
            SearchPanelViewModel searchPanelViewModel,
            IClientInfo clientInfo,
            IFileProvider fileProvider)
        {
            // The connection string is taken from the client info and passed on to the browser.
            MainViewModel = new SearchSetsSideBarViewModel(repository, modifier, dialogService, updateDataService, clientInfo.ConnectionString, searchItemsService, searchPanelViewModel, fileProvider);
        }

        public ImageSource Icon => Icons.Instance.SearchSetsTabIcon;
        public string Title => Resources.SearchSets;

        /// <summary>
        /// The tab shows no counter.
        /// </summary>
        public string CounterText => string.Empty;
        public bool IsCounterHighlighted => false;

        public string Id => SidebarTabIds.SearchSetsTab;
        string ISidebarTab.Title => Title;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;

                // Commands are re-queried on each real change of selection, before the new value
                // is stored.
                MainViewModel?.InvalidateCommands();
                _isSelected = value;
                NotifyOfPropertyChange(nameof(IsSelected));
            }
        }
        public bool IsVisible 
        { 
            get => _isVisible;
            set
            {
                // Unlike IsSelected, this raises notification even when the value does not change.
                _isVisible = value;
                NotifyOfPropertyChange(nameof(IsVisible));
            }
        }

        public string AutomationId => SidebarTabIds.SearchSetsTab;

        public SearchSetsSideBarViewModel MainViewModel { get; set; }

        public async Task InitAsync(IDataObject coordinationModel, CancellationToken ct)
        {
            // Title and icon are announced only after the browser finishes initializing, so
            // bindings read them again at that point.
            await MainViewModel.InitializeAsync(coordinationModel, ct);
            NotifyOfPropertyChange(nameof(Title));
            NotifyOfPropertyChange(nameof(Icon));
        }

        /// <summary>
        /// The text form is the localized title.
        /// </summary>
        public override string ToString() => Title;
    }
}
