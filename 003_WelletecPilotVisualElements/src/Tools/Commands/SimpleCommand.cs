using System;
using System.Windows.Input;

namespace Welletec.Pilot.VisualElements.Tools.Commands
{
    /// <summary>
    /// A command with a caption whose subclasses say what it does and when it may run.
    /// CanExecuteChanged is raised only by RaiseCanExecuteChanged.
    /// </summary>
    public abstract class SimpleCommandBase : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public string Caption { get; set; }

        public string Hint { get; set; }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        bool ICommand.CanExecute(object parameter)
        {
            return CanExecuteCore(parameter);
        }

        void ICommand.Execute(object parameter)
        {
            ExecuteCore(parameter);
        }

        protected abstract bool CanExecuteCore(object parameter);

        protected abstract void ExecuteCore(object parameter);
    }

    /// <summary>
    /// A command without a parameter: it does nothing and may always run unless a subclass says
    /// otherwise.
    /// </summary>
    public class SimpleCommand : SimpleCommandBase
    {
        public virtual void Execute()
        {
        }

        public virtual bool CanExecute()
        {
            return true;
        }

        protected virtual bool CanExecute(object parameter)
        {
            return CanExecute();
        }

        protected override bool CanExecuteCore(object parameter)
        {
            return CanExecute(parameter);
        }

        protected override void ExecuteCore(object parameter)
        {
            Execute();
        }
    }

    /// <summary>
    /// A command taking a parameter of type T; a parameter of another type is passed as default(T).
    /// </summary>
    public class SimpleCommand<T> : SimpleCommandBase
    {
        public virtual void Execute(T parameter)
        {
        }

        public virtual bool CanExecute(T parameter)
        {
            return true;
        }

        protected override bool CanExecuteCore(object parameter)
        {
            return CanExecute(parameter is T value ? value : default);
        }

        protected override void ExecuteCore(object parameter)
        {
            Execute(parameter is T value ? value : default);
        }
    }
}
