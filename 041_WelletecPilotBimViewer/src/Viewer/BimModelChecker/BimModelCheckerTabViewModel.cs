/*
 * Sidebar tab for the model checker: it builds a BimModelCheckerViewModel from the injected
 * services and forwards selection changes and initialization to it. Title, icon and automation id
 * are fixed, and the counter is always empty and never highlighted. InitAsync initializes the
 * inner view model and then refreshes the title and icon bindings.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.Bim.SDK.ModelTab.SidebarTab;
using Welletec.Pilot.BimViewer.Controls.Themes;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data.DataUpdateService;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchSetsTab;
using Welletec.Pilot.BimViewer.Viewer.BimModelChecker.Data;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker
{
    public class BimModelCheckerTabViewModel : PropertyChangedBase, ICompactTabItem, ISidebarTab
    {
        private bool _isSelected;
        private bool _isVisible=true;

        public BimModelCheckerTabViewModel(IObjectsRepository repository,
            IObjectModifier modifier,
            IDialogService dialogService,
            IUpdateDataService updateDataService,
            ISearchResultListener searchResultListener,
            IBimModelCheckerService bimModelCheckerService,
            ISearchSetTabNavigationService searchSetTabNavigationService,
            ITabServiceProvider tabServiceProvider,
            IBimJournalsModifier bimJournalsModifier,
            IClientInfo clientInfo,
            IFileProvider fileProvider)
        {
            // Every constructor argument is handed on unchanged, and the tab keeps none of them
            // itself.
            MainViewModel = new BimModelCheckerViewModel(dialogService, repository, modifier, updateDataService, searchResultListener,
                bimModelCheckerService, searchSetTabNavigationService, tabServiceProvider, bimJournalsModifier, clientInfo, fileProvider);
        }

        public ImageSource Icon => Icons.Instance.InformationModelCheck;
        public string Title => Resources.InformationModelCheckerTitle;
        public string CounterText => string.Empty;

        public bool IsCounterHighlighted => false;

        public string Id => SidebarTabIds.BimModelCheckerTab;

        string ISidebarTab.Title => Title;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Setting the current value again returns here, so no command invalidation or
                // change notification happens.
                if (_isSelected == value)
                {
                    return;
                }

                // The inner view model's command states are re-evaluated before the flag is
                // stored; the null check covers MainViewModel being set to null through its public
                // setter.
                MainViewModel?.InvalidateCommands();
                _isSelected = value;
                NotifyOfPropertyChange(nameof(IsSelected));
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                NotifyOfPropertyChange(nameof(IsVisible));
            }
        }
        public string AutomationId => SidebarTabIds.BimModelCheckerTab;

        public BimModelCheckerViewModel MainViewModel { get; set; }

        /// <summary>
        /// The inner initialization is awaited first, so the title and icon notifications fire only
        /// after it completes; if it is cancelled or fails they are skipped.
        /// </summary>
        public async Task InitAsync(IDataObject coordinationModel, CancellationToken ct)
        {
            await MainViewModel.InitializeAsync(coordinationModel, ct);
            NotifyOfPropertyChange(nameof(Title));
            NotifyOfPropertyChange(nameof(Icon));
        }

        public override string ToString()
        {
            return Title;
        }
    }
}
