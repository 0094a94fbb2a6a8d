/*
 * A Prism DelegateCommand that flips an IsChecked state each time it executes, then runs the given
 * action; it can always execute.
 */
using System;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.VisualElements.Tools.Commands
{
    public class ToggleDelegateCommand : DelegateCommand, IToggleDelegateCommand
    {
        public ToggleDelegateCommand(System.Action executeMethod, System.Action<ToggleDelegateCommand> onStateChanged = null)
            : base(() => executeMethod(), () => true)
        {
            _onStateChanged = onStateChanged;
        }

        private bool _isChecked;
        private readonly System.Action<ToggleDelegateCommand> _onStateChanged;

        public event EventHandler IsCheckedChanged;

        /// <summary>
        /// Setting the same value does nothing. A real change notifies IsChecked, then calls the
        /// onStateChanged callback, then raises IsCheckedChanged, in that order. Setting the
        /// property directly does not run the execute action.
        /// </summary>
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (Equals(value, _isChecked)) return;

                _isChecked = value;

                NotifyOfPropertyChange("IsChecked");

                _onStateChanged?.Invoke(this);

                IsCheckedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void Execute(object parameter)
        {
            // Toggling before the base call lets the execute action read the new state.
            ToggleState();
            base.Execute(parameter);
        }

        public override void Execute()
        {
            ToggleState();
            base.Execute();
        }

        protected void ToggleState()
        {
            IsChecked = !IsChecked;
        }
    }
}
