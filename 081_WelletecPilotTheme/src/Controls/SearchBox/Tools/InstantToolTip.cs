/*
 * An attached property that opens a tooltip above a SearchBox as soon as the value is set, without
 * waiting for hover. Targets that are not SearchBox are ignored.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Welletec.Pilot.Theme.Controls.SearchBox.Tools
{
    public class InstantToolTip
    {
        public static readonly DependencyProperty ToolTipProperty = DependencyProperty.RegisterAttached("ToolTip", typeof(object), typeof(InstantToolTip),
                new PropertyMetadata(null, OnTooltipChanged));

        public static void SetToolTip(DependencyObject element, object value)
        {
            element.SetValue(ToolTipProperty, value);
        }

        public static object GetToolTip(DependencyObject element)
        {
            return element.GetValue(ToolTipProperty);
        }

        private static void OnTooltipChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var sbox = sender as SearchBox;
            if (sbox == null)
                return;

            var message = e.NewValue;
            // An existing ToolTip on the box is reused and repositioned. Otherwise a new one is
            // made.
            var tt = sbox.ToolTip as ToolTip ?? new ToolTip();
            tt.Placement = PlacementMode.Top;
            tt.PlacementTarget = sbox;
            tt.Content = message;
            // A null value removes the tooltip from the box.
            sbox.ToolTip = message != null ? tt : null;

            // Отложенный запуск вывода тултипа
            sbox.Dispatcher.BeginInvoke((Action) (() =>
            {
                // This is queued at Background priority, so it runs after pending higher-priority
                // dispatcher work. The tooltip opens for a non-empty string or any non-null
                // object, and an empty string closes it.
                tt.IsOpen = tt.Content is string
                    ? !string.IsNullOrEmpty((string) tt.Content)
                    : tt.Content != null;
            }), DispatcherPriority.Background);
        }
    }
}
