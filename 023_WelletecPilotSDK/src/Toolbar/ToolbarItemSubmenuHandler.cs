using System;

namespace Welletec.Pilot.SDK.Toolbar
{
    /// <summary>
    /// Base of an add-in's handler of a toolbar menu button's submenu, which the client calls
    /// across the add-in's boundary when the submenu is opened.
    /// </summary>
    public abstract class ToolbarItemSubmenuHandler : MarshalByRefObject, IToolbarItemSubmenuHandler
    {
        public abstract void OnSubmenuRequested(IToolbarBuilder builder);
    }
}
