/*
 * Wraps a plugin's title, icon bytes and view as a sidebar tab that also meets the compact-tab
 * contract. IsSelected and IsVisible raise change notifications through PropertyChangedBase, and
 * all other members are fixed at construction.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Welletec.Pilot.Bim.SDK.ModelTab.SidebarTab;
using Welletec.Pilot.BimViewer.Converters;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.Theme.Tools;

namespace Welletec.Pilot.BimViewer.SDK.PluginTabs
{
    public class PluginSidebarTab : PropertyChangedBase, ICompactTabItem, ISidebarTab
    {
        private bool _isSelected;
        /// <summary>
        /// IsVisible reads true until it is first assigned.
        /// </summary>
        private bool _isVisible = true;

        public PluginSidebarTab(string title, byte[] svgIcon, object view)
        {
            Id = Guid.NewGuid().ToString();
            Title = title;
            // The bytes are converted once here, so Icon returns the same ImageSource for the
            // tab's lifetime.
            Icon = ByteImageConverter.Convert(svgIcon);
            View = view as FrameworkElement;
        }
        public string Id { get; }
        public string AutomationId => Id;
        public string Title { get; }
        public ImageSource Icon { get; }
        /// <summary>
        /// Constants: these tabs never report counter text or a highlighted counter.
        /// </summary>
        public string CounterText => string.Empty;
        public bool IsCounterHighlighted => false;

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
