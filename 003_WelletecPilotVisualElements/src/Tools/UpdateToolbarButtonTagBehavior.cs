/*
 * This attached property copies its value onto the Tag of the nearest ToolbarButton ancestor of
 * the element it is set on. The ancestor search is deferred until the element has loaded.
 */
using System.Windows;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.VisualElements.Tools
{
    public class UpdateToolbarButtonTagBehavior
    {
        public static readonly DependencyProperty TagProperty =
         DependencyProperty.RegisterAttached("Tag", typeof(object), typeof(UpdateToolbarButtonTagBehavior), new PropertyMetadata(null, OnTagChanged));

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
            var element = (FrameworkElement)d;
            // Before load, each change adds another Loaded handler. Every handler reads the
            // current value through GetTag, so all of them write the latest tag.
            if (!element.IsLoaded)
            {
                element.Loaded += (o, args) => UpdateTag(element);
                return;
            }
            UpdateTag(element);
        }

        private static void UpdateTag(FrameworkElement element)
        {
            var tag = GetTag(element);
            var button = element.FindParent<ToolbarButton>();
            if (button == null)
            {
                // When the element has no ToolbarButton ancestor, setting the property throws
                // rather than doing nothing.
                throw new System.InvalidOperationException("UpdateToolbarButtonTagBehavior button not found");
            }
            button.Tag = tag;
        }
    }
}
