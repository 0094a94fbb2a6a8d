using Welletec.Pilot.BimViewer.Controls.Tools.ContextMenu;
using Welletec.Pilot.Theme.Controls;
using System.Windows;
using System.Windows.Input;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Adapters
{
    public class StickerMenuButton : ToolbarMenuButton
    {
        /// <summary>
        /// Вызываем создание контекстного меню при клике на кнопку
        /// </summary>
        protected override void OnClick()
        {
            ContextMenuBuilder.OnContextMenuOpening(this, null);
            base.OnClick();
        }

        /// <summary>
        /// Вызываем создание контекстного меню при клике на кнопку
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Called before the base, so the menu is built ahead of the base press handling; a
            // click builds it again.
            ContextMenuBuilder.OnContextMenuOpening(this, null);
            base.OnPreviewMouseLeftButtonDown(e);
        }
    }
}
