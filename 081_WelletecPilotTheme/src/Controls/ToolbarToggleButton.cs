/*
 * A toolbar button with its own IsChecked property, which flips on each click unless IsChecked is
 * bound.
 */
using System.Windows;

namespace Welletec.Pilot.Theme.Controls
{
    public class ToolbarToggleButton : ToolbarButton
    {
        public static readonly DependencyProperty IsCheckedProperty;

        static ToolbarToggleButton()
        {
            IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(ToolbarToggleButton), new PropertyMetadata(false));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToolbarToggleButton), new FrameworkPropertyMetadata(typeof(ToolbarToggleButton)));
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        protected override void OnClick()
        {
            base.OnClick();
            // When a binding is present the value is left to the binding source, and only unbound
            // buttons toggle themselves.
            if (GetBindingExpression(IsCheckedProperty) != null)
                return;
            IsChecked = !IsChecked;
        }
    }
}
