/*
 * Describes one extension tab for the host UI: an id, title and view fixed at construction, plus
 * an IsActive flag that raises a property change notice on every set, even when the value is
 * unchanged. ToString returns the title.
 */
using System;
using System.Windows;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.PluginLoader.ClientHost.TabsExtension
{
    public class ExtensionTab : PropertyChangedBase, ILinkedTab
    {
        private bool _isActive;

        public Guid TabId { get; }
        public string Title { get; }
        public FrameworkElement View { get; }

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                _isActive = value;
                NotifyOfPropertyChange(nameof(IsActive));
            }
        }

        public ExtensionTab(Guid id, string title, FrameworkElement view)
        {
            TabId = id;
            Title = title;
            View = view;
        }
        public override string ToString()
        {
            return Title;
        }
    }
}
