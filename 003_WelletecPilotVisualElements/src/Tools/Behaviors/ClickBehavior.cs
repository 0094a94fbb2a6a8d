/*
 * Runs an ICommand when the left mouse button is pressed on a FrameworkElement, either as an
 * attached Behavior or through the attached Command and CommandParameter properties alone. Both
 * paths subscribe the same static handler to PreviewMouseLeftButtonDown. That handler reads
 * Command and CommandParameter from the element itself, not from a behavior instance, so the
 * values must be set on the element.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace Welletec.Pilot.VisualElements.Tools.Behaviors
{
    public class ClickBehavior : Behavior<FrameworkElement>
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(ClickBehavior), new PropertyMetadata(null, CommandChanged));
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.RegisterAttached("CommandParameter", typeof(object), typeof(ClickBehavior), new PropertyMetadata(null));

        public static void SetCommand(UIElement element, ICommand value)
        {
            element.SetValue(CommandProperty, value);
        }

        public static ICommand GetCommand(UIElement element)
        {
            return (ICommand)element.GetValue(CommandProperty);
        }

        public static void SetCommandParameter(UIElement element, object value)
        {
            element.SetValue(CommandParameterProperty, value);
        }

        public static object GetCommandParameter(UIElement element)
        {
            return element.GetValue(CommandParameterProperty);
        }

        protected override void OnAttached()
        {
            AssociatedObject.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
        }

        private static void CommandChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var element = (FrameworkElement)sender;

            // Removing before adding means repeated Command assignments do not stack
            // subscriptions. Setting Command to null leaves the handler in place, and the handler
            // then returns early.
            element.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
            element.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
        }

        private static void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var element = (FrameworkElement)sender;

            var command = (ICommand)element.GetValue(CommandProperty);
            if (command == null)
            {
                return;
            }

            var parameter = element.GetValue(CommandParameterProperty);

            if (command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }

            // The press is marked handled even when CanExecute returns false, so later handlers of
            // this press that do not ask for handled events skip it. Only a null command lets the
            // press pass on.
            e.Handled = true;
        }
    }
}
