/*
 * Attached properties let XAML give a TextBox a command, plus an optional parameter, that runs
 * each time the box loses focus. Setting Command hooks the LostFocus handler. The handler reads
 * Command and CommandParameter back from the same box when focus is lost, so it always uses the
 * latest bound values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Welletec.Pilot.Client.Controls.ObjectCard.Behaviors
{
    class CheckUniqueBehavior
    {
        /// <summary>
        /// Its change callback is what wires up the TextBox; setting only CommandParameter does
        /// nothing by itself.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached("Command",
                typeof(ICommand), typeof(CheckUniqueBehavior), new PropertyMetadata(null, OnCommandPropertyChanged));
        
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.RegisterAttached("CommandParameter",
                typeof(object), typeof(CheckUniqueBehavior));
        
        public static ICommand GetCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(CommandProperty);
        }

        public static void SetCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(CommandProperty, value);
        }

        public static object GetCommandParameter(DependencyObject obj)
        {
            return obj.GetValue(CommandParameterProperty);
        }

        public static void SetCommandParameter(DependencyObject obj, object value)
        {
            obj.SetValue(CommandParameterProperty, value);
        }

        private static void OnCommandPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBox = d as TextBox;
            // Any other element type throws whenever its Command value changes, including a change
            // back to null.
            if (!(d is TextBox))
            {
                throw new ArgumentException("CheckUnique behavior can be attached to a TextBox instance only");
            }
            textBox.LostFocus += TextBoxOnLostFocus;
        }

        private static void TextBoxOnLostFocus(object sender, RoutedEventArgs routedEventArgs)
        {
            var textBox = (TextBox)sender;
            var command = (ICommand)textBox.GetValue(CommandProperty);
            var commandParameter = textBox.GetValue(CommandParameterProperty);
            // With a null command, for example after a binding clears it, losing focus does
            // nothing.
            if (command != null)
                command.Execute(commandParameter);
        }
    }
}
