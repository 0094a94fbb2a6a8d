/*
 * Event data holding a settable context menu builder for a menu-opened event.
 */
using System;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.XpsRender.Viewer
{
    public class MenuOpenedEventArgs : EventArgs
    {
        public IContextMenuBuilder ContextMenuBuilder { get; set; }
    }
}
