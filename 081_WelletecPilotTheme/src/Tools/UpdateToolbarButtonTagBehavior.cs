/*
 * Copies the attached Tag value onto the Tag of the ToolbarButton returned by FindParent for the
 * element. The copy is deferred until the element has loaded, because the search needs the visual
 * tree to be in place.
 */
using System;
using System.Windows;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Theme.Tools
{
    public class UpdateToolbarButtonTagBehavior
    {
        public static readonly DependencyProperty TagProperty =
            DependencyProperty.RegisterAttached("Tag", typeof (object), typeof (UpdateToolbarButtonTagBehavior),
                new PropertyMetadata(null, OnTagChanged));

        public static object GetTag(DependencyObject obj)
        {
            return obj.GetValue(TagProperty);
        }

        public static void SetTag(DependencyObject obj, object value)
        {
            obj.SetValue(TagProperty, value);
        }

        private static void OnTagChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast requires a FrameworkElement, the first type here that exposes IsLoaded and
            // Loaded.
            var element = (FrameworkElement) d;
            if (!element.IsLoaded)
            {
                element.Loaded += ElementOnLoaded;
                return;
            }
            UpdateTag(element);
        }

        private static void ElementOnLoaded(object sender, RoutedEventArgs e)
        {
            var element = (FrameworkElement) sender;
            if (element != null)
            {
                // The handler detaches itself, so a later reload does not repeat the copy.
                element.Loaded -= ElementOnLoaded;
                UpdateTag(element);
            }
        }

        private static void UpdateTag(FrameworkElement element)
        {
            // The value is read when the copy runs, so a Tag changed before loading is applied
            // with its latest value.
            var tag = GetTag(element);
            var button = element.FindParent<ToolbarButton>();

            // A missing button raises an InvalidOperationException instead of silently dropping
            // the value.
            if (button == null)
                throw new InvalidOperationException("UpdateToolbarButtonTagBehavior button not found");

            button.Tag = tag;
        }
    }
}
