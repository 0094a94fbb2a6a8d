/*
 * Attached properties that run a command on a left-button double click. Setting Command hooks
 * PreviewMouseLeftButtonDown on the element. On the second click the handler skips clicks whose
 * source is marked IsInhibitor, then runs Command with CommandParameter if CanExecute allows and
 * marks the event handled. IsInhibitor inherits down the element tree, so marking a container
 * covers everything inside it.
 */
using System.Windows;
using System.Windows.Input;

namespace Welletec.Pilot.Theme.Tools
{
    public class DoubleClickBehavior
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(DoubleClickBehavior),
            new PropertyMetadata(null, CommandChanged));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.RegisterAttached("CommandParameter", typeof(object), typeof(DoubleClickBehavior),
            new PropertyMetadata(null));

        /// <summary>
        /// Inherited value: setting it on a panel makes double clicks on any element inside that
        /// panel, such as a button in a list row, be ignored.
        /// </summary>
        public static readonly DependencyProperty IsInhibitorProperty =
            DependencyProperty.RegisterAttached("IsInhibitor", typeof(bool), typeof(DoubleClickBehavior),
            new FrameworkPropertyMetadata(false) { Inherits = true });

        public static readonly DependencyProperty IsAcceleratorProperty =
            DependencyProperty.RegisterAttached("IsAccelerator", typeof(bool), typeof(DoubleClickBehavior),
            new FrameworkPropertyMetadata(false) { Inherits = true });

        public static void SetIsAccelerator(DependencyObject element, bool value)
        {
            element.SetValue(IsAcceleratorProperty, value);
        }

        public static bool GetIsAccelerator(DependencyObject element)
        {
            return (bool)element.GetValue(IsAcceleratorProperty);
        }

        public static void SetIsInhibitor(UIElement element, bool value)
        {
            element.SetValue(IsInhibitorProperty, value);
        }

        public static bool GetIsInhibitor(UIElement element)
        {
            return (bool)element.GetValue(IsInhibitorProperty);
        }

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

        private static void CommandChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Removing before adding keeps exactly one handler even when Command is set
            // repeatedly. The cast requires a FrameworkElement, and the handler stays attached
            // when Command becomes null.
            var element = (FrameworkElement)sender;
            element.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
            element.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
        }

        private static void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only the second click of a sequence fires; a ClickCount of 3 or more is ignored as
            // well.
            if (e.ClickCount != 2)
                return;

            // Source and OriginalSource are both checked because the clicked visual part may sit
            // inside a templated control whose Source is the control itself; either one carrying
            // IsInhibitor true cancels the click.
            var source = e.Source as DependencyObject;
            if (source != null && (bool)source.GetValue(IsInhibitorProperty))
                return;

            var originalSource = e.OriginalSource as DependencyObject;
            if (originalSource != null && (bool)originalSource.GetValue(IsInhibitorProperty))
                return;

            var element = (FrameworkElement)sender;
            var command = (ICommand)element.GetValue(CommandProperty);
            // A null Command leaves the event unhandled, so other handlers still receive it.
            if (command == null)
                return;
            var parameter = element.GetValue(CommandParameterProperty);

            if (command.CanExecute(parameter))
            {
                command.Execute(parameter);
                // Marked handled only after the command runs, which stops the tunnelling event
                // from reaching inner elements; when CanExecute is false the event continues.
                e.Handled = true;
            }
        }
    }
}
