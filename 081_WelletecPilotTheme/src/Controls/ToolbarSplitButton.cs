/*
 * A toolbar button that opens its ContextMenu below itself, shifted left by ParentWidth plus 5. A
 * left-button press toggles the menu, the following Click opens it only if it is closed, and
 * keyboard activation reaches just OnClick. Right-button releases are swallowed in the preview
 * phase.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Welletec.Pilot.Theme.Controls
{
    public class ToolbarSplitButton : ToolbarButton
    {
        public static readonly DependencyProperty ParentControlWidthProperty;

        static ToolbarSplitButton()
        {
            // The property is registered as "ParentWidth", the name XAML and bindings use,
            // although the field is ParentControlWidthProperty; it defaults to 0.
            ParentControlWidthProperty = DependencyProperty.Register("ParentWidth", typeof(double), typeof(ToolbarSplitButton),
                new PropertyMetadata(0.0));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToolbarSplitButton), new FrameworkPropertyMetadata(typeof(ToolbarSplitButton)));
        }

        protected override void OnPreviewMouseRightButtonUp(MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            ToggleMenuVisibility();
        }

        public double ParentWidth
        {
            get { return (double)GetValue(ParentControlWidthProperty); }
            set { SetValue(ParentControlWidthProperty, value); }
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

        private void ShowMenu()
        {
            if (ContextMenu != null && !ContextMenu.IsOpen)
            {
                // Updating the ItemsSource binding target refreshes the menu items from their
                // source just before opening.
                var bindingExpression = ContextMenu.GetBindingExpression(ItemsControl.ItemsSourceProperty);
                if (bindingExpression != null)
                    bindingExpression.UpdateTarget();
                ContextMenu.PlacementTarget = this;
                ContextMenu.Placement = PlacementMode.Bottom;
                ContextMenu.VerticalOffset = -5;
                // Example: ParentWidth 40 gives HorizontalOffset -45, so the menu moves 45 units
                // left of where Bottom placement would put it.
                ContextMenu.HorizontalOffset = -(ParentWidth + 5);
                ContextMenu.HasDropShadow = false;
                ContextMenu.IsOpen = true;
            }
        }
    }
}
