/*
 * Moves keyboard focus to a chosen element whenever the left mouse button goes down on a DataGrid;
 * setting the attached FocusTarget property on the grid wires this up.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Welletec.Pilot.VisualElements.Tools.Behaviors
{
    public class DataGridFocusBehavior
    {
        public static readonly DependencyProperty FocusTargetProperty = DependencyProperty.RegisterAttached("FocusTarget", typeof(FrameworkElement), typeof(DataGridFocusBehavior), new PropertyMetadata(null, OnFocusTargetChanged));

        public static void SetFocusTarget(DependencyObject element, FrameworkElement value)
        {
            element.SetValue(FocusTargetProperty, value);
        }

        public static FrameworkElement GetFocusTarget(DependencyObject element)
        {
            return (FrameworkElement)element.GetValue(FocusTargetProperty);
        }

        private static void OnFocusTargetChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            var focusTarget = e.NewValue as FrameworkElement;
            if (dataGrid == null || focusTarget == null)
            {
                return;
            }
            
            // The focus call is handed to RunAsync at Normal priority rather than made during the
            // press. The target is captured here, so a later FocusTarget value adds another
            // handler instead of replacing this one.
            dataGrid.PreviewMouseLeftButtonDown += (s, a) => focusTarget.Dispatcher.RunAsync(() => focusTarget.Focus(), DispatcherPriority.Normal);
        }
    }
}
