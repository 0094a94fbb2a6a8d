/*
 * A WPF menu item that carries a bool IsAuto flag, stored as a dependency property that defaults
 * to true, and it declares its own default style key.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.VisualElements.Tools
{
    public class ToggleMenuItem : MenuItem
    {
        /// <summary>
        ///     IsAuto Dependency Property
        /// </summary>
        public static readonly DependencyProperty IsAutoProperty =
            DependencyProperty.Register("IsAuto", typeof(bool), typeof(ToggleMenuItem),
                new PropertyMetadata(true));

        static ToggleMenuItem()
        {
            // Makes WPF look up a style keyed by this type instead of the plain MenuItem style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToggleMenuItem),
                new FrameworkPropertyMetadata(typeof(ToggleMenuItem)));
        }

        public bool IsAuto
        {
            get { return (bool)GetValue(IsAutoProperty); }
            set { SetValue(IsAutoProperty, value); }
        }
    }
}
