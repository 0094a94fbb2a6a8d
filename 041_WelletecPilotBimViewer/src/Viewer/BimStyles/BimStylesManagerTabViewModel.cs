/*
 * A sidebar tab that shows the style manager, with a fixed icon, title and id and no counter. Its
 * only content is a BimStylesManagerViewModel built in the constructor from the repository, dialog
 * service and main view model. InitAsync does no loading; it only raises change notices for the
 * title and icon.
 */
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.Bim.SDK.ModelTab.SidebarTab;
using Welletec.Pilot.BimViewer.Controls.Themes;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.SDK;
using System.Windows.Media;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.BimViewer.Controls.Tools;
using System;
using Welletec.Pilot.BimViewer.Viewer.MainView;
using Welletec.Pilot.BimViewer.Data.DataUpdateService;
using System.Threading.Tasks;

namespace Welletec.Pilot.BimViewer.Viewer.BimStyles
{
    public class BimStylesManagerTabViewModel : PropertyChangedBase, ISidebarTab, ICompactTabItem
    {
        private bool _isSelected;
        private bool _isVisible = true;

        public ImageSource Icon { get; private set; } = Icons.Instance.StylePaletteList;

        public string Title { get; private set; } = Resources.StyleManagerTitle;

        public BimStylesManagerTabViewModel(
            IObjectsRepository repository,
            IObjectModifier objectModifier,
            Uri connectionString,
            IUpdateDataService updateDataService,
            IMainViewModel mainViewmodel,
            IDialogService dialogService)
        {
            // Of the constructor's parameters, only these three and a fixed name string are passed
            // on; the modifier, connection address and update service are not used.
            ActiveStylesViewModel = new BimStylesManagerViewModel(
                    repository,
                    dialogService,
                    mainViewmodel,
                    "BimStylesManagerViewModel");
        }

        /// <summary>
        /// Returns an empty text and a false highlight every time, so the tab never shows a count.
        /// </summary>
        public string CounterText => string.Empty;

        public bool IsCounterHighlighted => false;

        public string Id => SidebarTabIds.StylesManagerTab;

        string ISidebarTab.Title => Title;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Skips the notification when the value is unchanged, unlike IsVisible, which
                // notifies on every assignment.
                if (_isSelected == value)
                    return;
                _isSelected = value;
                NotifyOfPropertyChange(nameof(IsSelected));
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                NotifyOfPropertyChange(nameof(IsVisible));
            }
        }

        public string AutomationId => SidebarTabIds.StylesManagerTab;

        public BimStylesManagerViewModel ActiveStylesViewModel { get; set; }

        /// <summary>
        /// Completes at once, since nothing is awaited.
        /// </summary>
        public Task InitAsync()
        {
            NotifyOfPropertyChange(nameof(Title));
            NotifyOfPropertyChange(nameof(Icon));
            return Task.CompletedTask;
        }
    }
}
