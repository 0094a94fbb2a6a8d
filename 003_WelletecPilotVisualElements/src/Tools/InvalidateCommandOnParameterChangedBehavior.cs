 /*
  * Copies a bound value into a button's CommandParameter, then asks a Prism DelegateCommandBase to
  * re-evaluate CanExecute, so the button's enabled state follows the parameter.
  */
 using System.Windows;
using System.Windows.Controls.Primitives;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.VisualElements.Tools
{
    public class InvalidateCommandOnParameterChangedBehavior
    {
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.RegisterAttached("CommandParameter", typeof(object),
            typeof(InvalidateCommandOnParameterChangedBehavior), new PropertyMetadata(default(object),OnCommandParameterChanged));

        public static object GetCommandParameter(DependencyObject obj)
        {
            return obj.GetValue(CommandParameterProperty);
        }

        public static void SetCommandParameter(DependencyObject obj, object value)
        {
            obj.SetValue(CommandParameterProperty, value);
        }

        private static void OnCommandParameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The direct cast throws InvalidCastException when the property is attached to
            // anything that is not a ButtonBase.
            var buttonBase = (ButtonBase) d;
            
            buttonBase.CommandParameter = e.NewValue;

            // Only a Prism delegate command is refreshed. Other ICommand types receive the new
            // parameter but get no CanExecute refresh from this code.
            var command = buttonBase.Command as DelegateCommandBase;

            command?.RaiseCanExecuteChanged();
        }
    }
}
