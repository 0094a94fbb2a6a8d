/*
 * Forwards a trigger's firing to a bound command: Invoke passes Command.Execute either the
 * trigger's parameter, such as the event arguments of an EventTrigger, or the bound
 * CommandParameter.
 */
using System.Windows;
using Microsoft.Xaml.Behaviors;
using System.Windows.Input;

namespace Welletec.Pilot.VisualElements.Tools.Commands
{
    public class EventToCommandActionTrigger : TriggerAction<DependencyObject>
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(object), typeof(EventToCommandActionTrigger), new PropertyMetadata(null));
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(EventToCommandActionTrigger), new PropertyMetadata(null));

        public object Command
        {
            get => GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        /// <summary>
        /// A plain CLR property, so XAML can set it but not bind it.
        /// </summary>
        public bool PassEventArgsToCommand { get; set; }

        protected override void Invoke(object parameter)
        {
            var command = (ICommand)Command;
            // CanExecute is not consulted. A null Command does nothing, while a non-null value
            // that is not an ICommand makes the cast throw.
            command?.Execute(PassEventArgsToCommand ? parameter : CommandParameter);
        }
    }
}
