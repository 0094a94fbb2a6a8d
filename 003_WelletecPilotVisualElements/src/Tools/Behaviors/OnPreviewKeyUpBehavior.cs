/*
 * Runs a bound command when a chosen key is released over an element. Setting the attached Command
 * property subscribes the element's PreviewKeyUp. Each key-up then reads Key, Command and
 * CommandParameter back from the element, so Key and CommandParameter may be set before or after
 * Command.
 */
using System.Windows;
using System.Windows.Input;

namespace Welletec.Pilot.VisualElements.Tools.Behaviors
{
    public class OnPreviewKeyUpBehavior
    {
        /// <summary>
        /// Only this property has a change callback: assigning a non-null ICommand to a
        /// FrameworkElement is what hooks up the key handler.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached ("Command", typeof (ICommand), typeof (OnPreviewKeyUpBehavior),
                new PropertyMetadata (null, OnCommandChanged));

        /// <summary>
        /// Defaults to Key.None, so a key must be set for ordinary key releases to match.
        /// </summary>
        public static readonly DependencyProperty KeyProperty =
            DependencyProperty.RegisterAttached ("Key", typeof (Key), typeof (OnPreviewKeyUpBehavior),
                new PropertyMetadata (Key.None));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.RegisterAttached ("CommandParameter", typeof (object), typeof (OnPreviewKeyUpBehavior),
                new PropertyMetadata (null));

        public static void SetCommand (DependencyObject element, ICommand value)
        {
            element.SetValue (CommandProperty, value);
        }

        public static ICommand GetCommand (DependencyObject element)
        {
            return (ICommand) element.GetValue (CommandProperty);
        }

        public static void SetKey (DependencyObject element, Key value)
        {
            element.SetValue (KeyProperty, value);
        }

        public static Key GetKey (DependencyObject element)
        {
            return (Key) element.GetValue (KeyProperty);
        }

        public static void SetCommandParameter (DependencyObject element, object value)
        {
            element.SetValue (CommandParameterProperty, value);
        }

        public static object GetCommandParameter (DependencyObject element)
        {
            return element.GetValue (CommandParameterProperty);
        }

        /// <summary>
        /// Returns early when the sender is not a FrameworkElement or the new value is not an
        /// ICommand, so other element types never get the handler.
        /// </summary>
        static void OnCommandChanged (DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var element = sender as FrameworkElement;
            var command = e.NewValue as ICommand;

            if (element == null || command == null)
            {
                return;
            }

            // The handler is removed before being added, so setting Command again keeps a single
            // subscription. It stays subscribed when Command is cleared.
            element.PreviewKeyUp -= OnPreviewKeyUp;
            element.PreviewKeyUp += OnPreviewKeyUp;
        }

        /// <summary>
        /// Example: with Key set to Enter, releasing Enter runs Command with the current
        /// CommandParameter, but only if CanExecute returns true. Any other key, or a Command
        /// cleared to null, does nothing. The event is not marked handled, so it keeps routing.
        /// </summary>
        static void OnPreviewKeyUp (object sender, KeyEventArgs e)
        {
            var targetElement = (FrameworkElement)sender;
            var key = (Key)targetElement.GetValue (KeyProperty);
            var sharedCommand = (ICommand)targetElement.GetValue (CommandProperty);
            var parameter = GetCommandParameter (targetElement);

            if (e.Key == key && sharedCommand != null && sharedCommand.CanExecute (parameter))
            {
                sharedCommand.Execute (parameter);
            }
        }
    }
}
