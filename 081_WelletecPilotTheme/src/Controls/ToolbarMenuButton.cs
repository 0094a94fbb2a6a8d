/*
 * A toolbar button that opens its ContextMenu below itself and raises MenuOpening first so
 * handlers can prepare the menu. Pressing the left button toggles the menu, and the Click that
 * follows finds it already open and leaves it. Keyboard activation reaches only OnClick and opens
 * the menu there.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Welletec.Pilot.Theme.Controls
{
    public class ToolbarMenuButton : ToolbarButton
    {
        public event EventHandler MenuOpening;

        static ToolbarMenuButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToolbarMenuButton), new FrameworkPropertyMetadata(typeof(ToolbarMenuButton)));
        }

        protected override void OnPreviewMouseRightButtonUp(MouseButtonEventArgs e)
        {
            // Handling the right-button release in the preview phase keeps it from the button's
            // usual handlers, so only the left-button and click paths drive the menu.
            e.Handled = true;
        }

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
            if (ContextMenu != null)
            {
                if (ContextMenu.IsOpen)
                {
                    ContextMenu.IsOpen = false;
                }
                else
                {
                    ShowMenu();
                }
            }
        }

        protected virtual void ShowMenu()
        {
            // MenuOpening is raised before the null and IsOpen checks, so a single mouse click can
            // raise it twice, once from the press and once from OnClick.
            var handler = MenuOpening;
            if (handler != null)
                handler(this, EventArgs.Empty);
            if (ContextMenu != null && !ContextMenu.IsOpen)
            {
                // Refreshing the ItemsSource binding target pulls the current items just before
                // the menu opens.
                var bindingExpression = ContextMenu.GetBindingExpression(ItemsControl.ItemsSourceProperty);
                if (bindingExpression != null)
                    bindingExpression.UpdateTarget();
                ContextMenu.PlacementTarget = this;
                ContextMenu.Placement = PlacementMode.Bottom;
                ContextMenu.VerticalOffset = -5;
                ContextMenu.HorizontalOffset = -5;
                ContextMenu.HasDropShadow = false;
                ContextMenu.IsOpen = true;
            }
        }
    }
}
