 /*
  * Executes a bound command when the window that owns the attached window closes. After the
  * attached window loads, the behavior looks up an enclosing Window with FindParent and subscribes
  * to its Closed event. That handler then executes Command with CommandParameter.
  */
 using System;
using System.Windows;
using System.Windows.Input;
using Welletec.Pilot.Theme.Tools;
using Microsoft.Xaml.Behaviors;

namespace Welletec.Pilot.VisualElements.Tools
{
    public class CloseViewCommandBehavior: Behavior<Window>
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(CloseViewCommandBehavior), new PropertyMetadata(null));
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.RegisterAttached("CommandParameter", typeof(object), typeof(CloseViewCommandBehavior), new PropertyMetadata(null));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        protected override void OnAttached()
        {
            AssociatedObject.Loaded += AssociatedObjectLoaded;
        }

        private void AssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            var ownerWindow = AssociatedObject.FindParent<Window>();
            // If no enclosing window is found, nothing is subscribed and the command never runs.
            if(ownerWindow!=null)
                ownerWindow.Closed += OwnerWindowOnClosed;
        }


        private void OwnerWindowOnClosed(object sender, EventArgs eventArgs)
        {
            // Command must be bound by the time the owner closes. CanExecute is not consulted
            // before executing.
            Command.Execute(CommandParameter);
        }
    }
}
