/*
 * Attached properties that let XAML set a Hardcodet TaskbarIcon's tooltip text and icon through
 * bindings. Each change callback copies the new value onto the TaskbarIcon. Values set on any
 * other kind of element, and null values, are ignored, so the tray keeps its previous tooltip or
 * icon when a bound value becomes null.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Controls;

using Hardcodet.Wpf.TaskbarNotification;

namespace Welletec.Pilot.Client.Tools
{
    public static class TaskbarIconBehavior
    {
        /// <summary>
        /// The change callback is what pushes the text to the TaskbarIcon; the stored attached
        /// value is not read anywhere else here.
        /// </summary>
        public static readonly DependencyProperty TooptipProperty =
            DependencyProperty.RegisterAttached("Tooptip", typeof(string), typeof(TaskbarIconBehavior), new PropertyMetadata(null, OnTooltipChanged));

        /// <summary>
        /// Typed as System.Drawing.Icon rather than a WPF ImageSource, because that is what
        /// TaskbarIcon.Icon accepts.
        /// </summary>
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.RegisterAttached("Icon", typeof(Icon), typeof(TaskbarIconBehavior), new PropertyMetadata(null, OnIconChanged));

        public static void SetTooptip(DependencyObject element, string value)
        {
            element.SetValue(TooptipProperty, value);
        }

        public static string GetTooptip(DependencyObject element)
        {
            return (string)element.GetValue(TooptipProperty);
        }

        public static void SetIcon(DependencyObject element, Icon value)
        {
            element.SetValue(IconProperty, value);
        }

        public static Icon GetIcon(DependencyObject element)
        {
            return (Icon)element.GetValue(IconProperty);
        }

        private static void OnTooltipChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var icon = d as TaskbarIcon;
            var value = e.NewValue as string;
            // If the value is cleared, this returns early and the old tooltip keeps showing.
            if (icon == null || value == null)
            {
                return;
            }

            icon.ToolTipText = value;
        }

        private static void OnIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var icon = d as TaskbarIcon;
            var value = e.NewValue as Icon;
            // The same guard applies as for the tooltip: a null icon leaves the current one in
            // place.
            if (icon == null || value == null)
            {
                return;
            }

            icon.Icon = value;
        }
    }
}
