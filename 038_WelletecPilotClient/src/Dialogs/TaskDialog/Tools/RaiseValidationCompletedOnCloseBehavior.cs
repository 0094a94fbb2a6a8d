/*
 * Attach to a dialog's content: on Loaded it finds the parent window and, when that window closes,
 * calls RaiseValidationCompleted on the DataContext if it implements IRaiseValidationCompleted.
 * The DataContext is read at close time, not at load time. Each Loaded event adds one more Closed
 * handler.
 */
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Client.Dialogs.TaskDialog.ViewModels;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;
using Microsoft.Xaml.Behaviors;

namespace Welletec.Pilot.Client.Dialogs.TaskDialog.Tools
{
    internal class RaiseValidationCompletedOnCloseBehavior : Behavior<FrameworkElement>
    {
        protected override void OnAttached()
        {
            AssociatedObject.Loaded += AssociatedObjectLoaded;
        }

        private void AssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            var window = AssociatedObject.FindParent<Window>();
            if (window != null)
                window.Closed += (s,a) => RaiseValidationCompleted();
        }

        private void RaiseValidationCompleted()
        {
            var vm = AssociatedObject.DataContext as IRaiseValidationCompleted;
            if (vm != null)
                vm.RaiseValidationCompleted();
        }
    }
}
