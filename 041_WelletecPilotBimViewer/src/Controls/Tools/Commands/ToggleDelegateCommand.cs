using System;
using Welletec.Prism.Commands;

namespace Welletec.Pilot.BimViewer.Controls.Tools.Commands
{
    /// <summary>
    /// A command with a checked state that each execution flips; the callback given at creation
    /// is told of every change of the state, then IsCheckedChanged is raised.
    /// </summary>
    public class ToggleDelegateCommand : DelegateCommand, IToggleDelegateCommand
    {
        private readonly Action<ToggleDelegateCommand> _onStateChanged;
        private bool _isChecked;

        public ToggleDelegateCommand(Action<ToggleDelegateCommand> onStateChanged, Func<bool> canExecuteMethod = null)
            : base(() => { }, canExecuteMethod)
        {
            _onStateChanged = onStateChanged;
        }

        public event EventHandler IsCheckedChanged;

        public bool IsCheckedChanging { get; private set; }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                    return;

                _isChecked = value;
                NotifyOfPropertyChange(nameof(IsChecked));

                IsCheckedChanging = true;
                try
                {
                    _onStateChanged?.Invoke(this);
                }
                finally
                {
                    IsCheckedChanging = false;
                }

                IsCheckedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void Execute(object parameter)
        {
            IsChecked = !IsChecked;
        }
    }
}
