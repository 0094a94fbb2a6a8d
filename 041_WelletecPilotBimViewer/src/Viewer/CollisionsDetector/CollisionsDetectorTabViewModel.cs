/*
 * Sidebar tab wrapper for the collision detector. It builds a CollisionsDetectorViewModel from the
 * services passed to its constructor and exposes the icon, title, id, selection and visibility
 * state that the sidebar reads. The real work is delegated to MainViewModel, which InitAsync
 * initializes for a coordination model before raising change notifications for Title and Icon. The
 * tab shows no counter.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.Bim.SDK.ModelTab.SidebarTab;
using Welletec.Pilot.BimViewer.Controls.Themes;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.BimViewer.Data.DataUpdateService;
using Welletec.Pilot.BimViewer.Security;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.BimViewer.Viewer.MainView;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchSetsTab;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme.Tools;
using Resources = Welletec.Pilot.BimViewer.Properties.Resources;

namespace Welletec.Pilot.BimViewer.Viewer.CollisionsDetector
{
    public class CollisionsDetectorTabViewModel : PropertyChangedBase, ICompactTabItem, ISidebarTab
    {
        private bool _isSelected;
        private bool _isVisible = true;

        public ImageSource Icon { get; private set; } = Icons.Instance.CollisionsDetectorIcon;

        public string Title { get; private set; } = Resources.CollisionsDetectorHeader;

        public CollisionsDetectorTabViewModel(
            IObjectsRepository repository,
            IObjectModifier objectModifier,
            Uri connectionString,
            IUpdateDataService updateDataService,
            ISecurityService securityService,
            IMainViewModel mainViewmodel,
            IDialogService dialogService,
            ITabServiceProvider tabServiceProvider,
            ICollisionsJournalsService collisionsJournalsService,
            ITransitionManager transitionManager,
            ISearchSetTabNavigationService searchSetTabNavigationService,
            IFileProvider fileProvider)
        {
            MainViewModel = new CollisionsDetectorViewModel(
                repository,
                objectModifier,
                connectionString,
                updateDataService,
                securityService,
                mainViewmodel,
                dialogService,
                tabServiceProvider,
                collisionsJournalsService,
                transitionManager,
                searchSetTabNavigationService,
                fileProvider);
        }

        public string CounterText => string.Empty;

        public bool IsCounterHighlighted => false;

        public string Id => SidebarTabIds.CollisionsDetectorTab;

        string ISidebarTab.Title => Title;

        /// <summary>
        /// Commands of MainViewModel are invalidated only on an actual change, and before the new
        /// value is stored and announced.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;

            set
            {
                if (_isSelected == value)
                    return;

                MainViewModel?.InvalidateCommands();

                _isSelected = value;
                NotifyOfPropertyChange(nameof(IsSelected));
            }
        }

        /// <summary>
        /// Unlike IsSelected, this raises a change notification on every set, even when the value
        /// does not change.
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;

            set
            {
                _isVisible = value;
                NotifyOfPropertyChange(nameof(IsVisible));
            }
        }

        /// <summary>
        /// AutomationId and Id return the same constant.
        /// </summary>
        public string AutomationId => SidebarTabIds.CollisionsDetectorTab;

        /// <summary>
        /// This is publicly settable, and the IsSelected setter tolerates a null value through its
        /// null-conditional call.
        /// </summary>
        public CollisionsDetectorViewModel MainViewModel { get; set; }

        /// <summary>
        /// The cancellation token is passed on to MainViewModel. The Title and Icon notifications
        /// are raised only if initialization completes without throwing or being canceled.
        /// </summary>
        public async Task InitAsync(IDataObject coordinationModel, CancellationToken ct)
        {
            await MainViewModel.InitializeAsync(coordinationModel, ct);

            NotifyOfPropertyChange(nameof(Title));
            NotifyOfPropertyChange(nameof(Icon));
        }
    }
}
