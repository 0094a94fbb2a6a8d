/*
 * Sidebar tab for styles: it creates the BimStylesViewModel that does the work and gives the
 * sidebar a fixed title, icon and id and an empty counter. Selecting or deselecting the tab
 * re-evaluates the inner view model's commands, and InitAsync only raises change notifications for
 * the title and icon. Most constructor arguments are passed on to the inner view model, while the
 * main view model argument is not kept.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Media;
using Welletec.Pilot.BimViewer.Controls.Themes;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data.DataUpdateService;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.Bim.SDK;
using Welletec.Pilot.Bim.SDK.ModelTab.SidebarTab;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.BimViewer.Viewer.MainView;

namespace Welletec.Pilot.BimViewer.Viewer.BimStyles
{
    public class BimStylesTabViewModel : PropertyChangedBase, ICompactTabItem, ISidebarTab
    {
        private bool _isSelected;
        private bool _isVisible=true;
        /// <summary>
        /// Icon and Title have private setters and are set only by these initializers.
        /// </summary>
        public ImageSource Icon { get; private set; } = Icons.Instance.StylePaletteFolder;
        public string Title { get; private set; } = Resources.StylesTitle;

        public BimStylesTabViewModel(IObjectsRepository repository,
            IObjectModifier objectModifier,
            IBimStylesHolder styleHolder,
            Uri connectionString,
            IUpdateDataService updateDataService,
            IMainViewModel mainViewmodel,
            IDialogService dialogService,
            IFileProvider fileProvider)
        {
            // The inner view model is created eagerly, so it exists before the tab is first shown.
            MainViewModel = new BimStylesViewModel(styleHolder, repository, objectModifier, connectionString, updateDataService, dialogService, fileProvider);
        }

        public string CounterText => string.Empty;

        public bool IsCounterHighlighted => false;

        public string Id => SidebarTabIds.StylesTab;

        string ISidebarTab.Title => Title;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Setting the current value again returns here without invalidating commands or
                // notifying.
                if (_isSelected == value)
                {
                    return;
                }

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

        public string AutomationId => SidebarTabIds.StylesTab;
        public BimStylesViewModel MainViewModel { get; set; }
        
        /// <summary>
        /// Completes synchronously, and nothing is loaded here.
        /// </summary>
        public Task InitAsync()
        {
            NotifyOfPropertyChange(nameof(Title));
            NotifyOfPropertyChange(nameof(Icon));
            return Task.CompletedTask;
        }
    }
}
