/*
 * Toolbar split button builder whose event asks subscribers for its submenu.
 */
using System;
using System.Windows;

namespace Welletec.Pilot.VisualElements.Tools.Toolbars
{
    public interface IToolBarSplitButtonItemBuilder : IToolbarButtonItemBuilder
    {
        event EventHandler<SubmenuRequestedEventArgs> SubmenuRequested;
    }
}
