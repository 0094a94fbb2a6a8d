/*
 * Wraps a plugin's title and view as a bottom-panel tab whose IsSelected and IsVisible raise
 * change notifications through PropertyChangedBase; everything else is fixed at construction.
 */
using System;
using System.Windows;
using Welletec.Pilot.Bim.SDK.ModelTab.BottomPanel;
using Welletec.Pilot.BimViewer.ViewModel;

namespace Welletec.Pilot.BimViewer.SDK.PluginTabs
{
    public class PluginBottomTab : PropertyChangedBase, IBottomPanelTab
    {
        private bool _isSelected;
        private bool _isVisible = true;

        public PluginBottomTab(string title, object view)
        {
            // A fresh GUID per instance, so tabs with equal titles still get distinct ids;
            // AutomationId reuses it.
            Id = Guid.NewGuid().ToString();
            Title = title;
            // The as cast leaves View null, without throwing, when the object passed in is not a
            // FrameworkElement.
            View = view as FrameworkElement;
        }

        public string Id { get; }
        public string AutomationId => Id;
        public string Title { get; }
        public FrameworkElement View { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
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

        public override string ToString() => Title;
    }
}
