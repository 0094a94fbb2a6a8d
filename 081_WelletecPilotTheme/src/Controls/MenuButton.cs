/*
 * A button that, on a left press, opens its ContextMenu as a drop-down just below itself, or
 * closes the menu if it is already open. It marks right-button release as handled, so that release
 * goes no further.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Welletec.Pilot.Theme.Controls
{
    public class MenuButton : System.Windows.Controls.Button
    {
        protected override void OnPreviewMouseRightButtonUp(MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// The toggle runs on press. When OnClick then calls ShowMenu, the IsOpen guard there makes
        /// it do nothing if the press already opened the menu.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            ToggleMenuVisibility();
        }

        protected override void OnClick()
        {
            base.OnClick();
            ShowMenu();
        }

        private void ToggleMenuVisibility()
        {
            if(ContextMenu == null)
                return;

            if (ContextMenu.IsOpen) 
            {
                ContextMenu.IsOpen = false;
                return;
            }

            ShowMenu();
        }

        private void ShowMenu()
        {
            if (ContextMenu == null || ContextMenu.IsOpen)
                return;

            // Refreshes the menu's items from its ItemsSource binding before showing, so the list
            // reflects the current source values.
            ContextMenu.GetBindingExpression(ItemsControl.ItemsSourceProperty)?.UpdateTarget();
            ContextMenu.PlacementTarget = this;
            ContextMenu.Placement = PlacementMode.Bottom;
            // The small negative offsets pull the menu slightly up and to the left of the button's
            // bottom edge.
            ContextMenu.VerticalOffset = -5;
            ContextMenu.HorizontalOffset = -5;
            ContextMenu.HasDropShadow = false;
            ContextMenu.IsOpen = true;
        }
    }
}
