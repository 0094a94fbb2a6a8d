/*
 * Wraps the shared SearchPanelViewModel as a bottom-panel tab and supplies its title, identifier,
 * and selection and visibility flags to the host.
 */
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.Tools;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.Bim.SDK.ModelTab.BottomPanel;

namespace Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel
{
    public class SearchPanelTabViewModel : PropertyChangedBase, ITitleProvider, IBottomPanelTab
    {
        private bool _isSelected;
        public SearchPanelViewModel SearchPanelViewModel { get; }

        /// <summary>
        /// The tab starts visible.
        /// </summary>
        private bool _isVisible = true;
        public SearchPanelTabViewModel(SearchPanelViewModel searchPanelViewModel)
        {
            SearchPanelViewModel = searchPanelViewModel;
        }

        /// <summary>
        /// The title comes from resources; ToString returns the same text.
        /// </summary>
        public string Title => Resources.SearchPanelTitle;

        /// <summary>
        /// Id returns the fixed AutomationId string.
        /// </summary>
        public string Id => AutomationId;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Notification is skipped when the value is unchanged; IsVisible, by contrast,
                // notifies on every set.
                if (_isSelected == value)
                    return;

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

        public override string ToString()
        {
            return Title;
        }

        public string AutomationId => "searchPanelTab";
    }
}
