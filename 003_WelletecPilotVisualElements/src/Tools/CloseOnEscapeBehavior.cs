/*
 * Closes a window on Escape. Once attached, the window gets an input binding from Escape to one
 * static command shared by all instances, with the window itself as the parameter. That command
 * closes the window through CloseWithResult with false.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.VisualElements.Tools
{
    public class CloseOnEscapeBehavior : Behavior<Window>
    {
        private static readonly ICommand CloseCommand;

        static CloseOnEscapeBehavior()
        {
            CloseCommand = new DelegateCommand<Window>(CloseWithCancelResult);
        }
        private static void CloseWithCancelResult(Window window)
        {
            WindowExtensions.CloseWithResult(window, false);
        }
        protected override void OnAttached()
        {
            var window = this.AssociatedObject;
            window.InputBindings.Add(new InputBinding(CloseCommand, new KeyGesture(Key.Escape))
                { CommandParameter = window });
        }
    }
}
