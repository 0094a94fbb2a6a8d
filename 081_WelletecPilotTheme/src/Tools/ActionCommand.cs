/*
 * Wraps a delegate as an ICommand that can always execute: Execute forwards its parameter to the
 * delegate, and CanExecuteChanged ignores subscribers because the answer never changes.
 */
using System;
using System.Windows.Input;

namespace Welletec.Pilot.Theme.Tools
{
    public class ActionCommand : ICommand
    {
        private readonly Action<object> _action;

        public ActionCommand(Action<object> action)
        {
            _action = action;
        }

        public void Execute(object parameter)
        {
            _action.Invoke(parameter);
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }
    }
}
