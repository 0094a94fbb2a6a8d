using System;
using System.Windows;

namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// Toolbar button builder that asks for its submenu through an event.
    /// </summary>
    public interface IToolbarMenuButtonItemBuilder : IToolbarButtonItemBuilder
    {
        event EventHandler<SubmenuRequestedEventArgs> SubmenuRequested;
    }
}
