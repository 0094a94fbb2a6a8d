/*
 * A named director that fills a ContextMenuBuilder with entries for a given target element.
 */
using System.Windows;

namespace Welletec.Pilot.BimViewer.Controls.Tools.ContextMenu
{
    public interface IContextMenuDirector
    {
        string MenuName { get; }
        void Construct(ContextMenuBuilder contextMenu, FrameworkElement target);
    }
}
