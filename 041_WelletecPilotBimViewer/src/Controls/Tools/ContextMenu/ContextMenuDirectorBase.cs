using System.Windows;

namespace Welletec.Pilot.BimViewer.Controls.Tools.ContextMenu
{
    /// <summary>
    /// Base for the viewer's context-menu directors: derived classes fill the menu for the target
    /// element through the viewer's menu builder.
    /// </summary>
    public abstract class ContextMenuDirectorBase : IContextMenuDirector
    {
        protected internal abstract void Construct(IContextMenuBuilder contextMenu, FrameworkElement target);

        public virtual string MenuName
        {
            get { return string.Empty; }
        }

        void IContextMenuDirector.Construct(ContextMenuBuilder contextMenu, FrameworkElement target)
        {
            Construct(contextMenu, target);
        }
    }
}
