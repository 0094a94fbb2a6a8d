/*
 * Attached properties copy a value into another element's DataContext: the element carrying both
 * properties pushes its SourceDataContext onto the FrameworkElement held in its TargetElement. The
 * two can be set in either order, because each change callback reads the other property from the
 * same element. A new source updates the current target, and a new target receives the current
 * source. The copy is one-way, so later DataContext changes on the target are not written back.
 */
using System.Windows;

namespace Welletec.Pilot.XpsRender.Printer
{
    public static class SyncDataContextBehavior
    {
        public static readonly DependencyProperty SourceDataContextProperty =
            DependencyProperty.RegisterAttached(
                "SourceDataContext", typeof(object), typeof(SyncDataContextBehavior),
                new PropertyMetadata(null, OnSourceDataContextChanged));

        public static readonly DependencyProperty TargetElementProperty =
            DependencyProperty.RegisterAttached(
                "TargetElement", typeof(FrameworkElement), typeof(SyncDataContextBehavior),
                new PropertyMetadata(null, OnTargetElementChanged));

        public static void SetSourceDataContext(DependencyObject element, object value)
        {
            element.SetValue(SourceDataContextProperty, value);
        }

        public static object GetSourceDataContext(DependencyObject element)
        {
            return element.GetValue(SourceDataContextProperty);
        }

        public static void SetTargetElement(DependencyObject element, FrameworkElement value)
        {
            element.SetValue(TargetElementProperty, value);
        }

        public static FrameworkElement GetTargetElement(DependencyObject element)
        {
            return (FrameworkElement)element.GetValue(TargetElementProperty);
        }

        private static void OnSourceDataContextChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // With no target yet, the value just stays stored on the element, and
            // OnTargetElementChanged applies it once a target is assigned.
            if (!(d.GetValue(TargetElementProperty) is FrameworkElement frameworkElement))
            {
                return;
            }

            frameworkElement.DataContext = e.NewValue;
        }

        private static void OnTargetElementChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Clearing the target to null leaves the previous target's DataContext as it was.
            if (!(e.NewValue is FrameworkElement frameworkElement))
            {
                return;
            }

            var sourceDataContext = d.GetValue(SourceDataContextProperty);
            frameworkElement.DataContext = sourceDataContext;
        }
    }
}
