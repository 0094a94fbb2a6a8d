// Stand-in for Prism 4's Microsoft.Practices.Prism.Commands.DelegateCommandBase: a command made of
// an execute and a can-execute delegate, with RaiseCanExecuteChanged, IsActive and the hint and
// input-gesture texts the program's tooltips read. The program's Prism build made its commands
// property-changed sources (derived commands call NotifyOfPropertyChange), so this one derives from
// Caliburn.Micro's PropertyChangedBase, and implemented the Theme's IRaiseCanExecuteChangedCommand
// (the client hands its commands out as such). Caption and Icon are the new-tab page's button texts
// and image (the client and the plug-in host set them); the stand-in builds for net10.0, where WPF's
// ImageSource is not at hand, so Icon holds the ImageSource as an object. As Prism's own, a
// CanExecuteChanged raised on another thread is passed to the thread the command was made on (the UI
// thread's synchronization context), so views may be told from worker threads.
using System;
using System.Threading;
using System.Windows.Input;

namespace Microsoft.Practices.Prism.Commands
{
    public abstract class DelegateCommandBase : Caliburn.Micro.PropertyChangedBase, ICommand, Welletec.Pilot.Theme.Tools.IRaiseCanExecuteChangedCommand
    {
        private readonly Action<object> _executeMethod;
        private readonly Func<object, bool> _canExecuteMethod;
        private bool _isActive;
        private string _caption;
        private object _icon;
        private readonly SynchronizationContext _synchronizationContext = SynchronizationContext.Current;
        private readonly int _threadId = Environment.CurrentManagedThreadId;

        protected DelegateCommandBase(Action<object> executeMethod, Func<object, bool> canExecuteMethod)
        {
            if (executeMethod == null || canExecuteMethod == null)
                throw new ArgumentNullException(nameof(executeMethod));
            _executeMethod = executeMethod;
            _canExecuteMethod = canExecuteMethod;
        }

        public event EventHandler CanExecuteChanged;

        public event EventHandler IsActiveChanged;

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive == value)
                    return;
                _isActive = value;
                IsActiveChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public string Caption
        {
            get { return _caption; }
            set
            {
                _caption = value;
                NotifyOfPropertyChange(nameof(Caption));
            }
        }

        public object Icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                NotifyOfPropertyChange(nameof(Icon));
            }
        }

        public string Hint { get; set; }

        public string InputGestureText { get; set; }

        public void RaiseCanExecuteChanged()
        {
            OnCanExecuteChanged();
        }

        protected virtual void OnCanExecuteChanged()
        {
            if (_synchronizationContext != null && Environment.CurrentManagedThreadId != _threadId)
                _synchronizationContext.Post(_ => CanExecuteChanged?.Invoke(this, EventArgs.Empty), null);
            else
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void Execute(object parameter)
        {
            _executeMethod(parameter);
        }

        protected virtual bool CanExecute(object parameter)
        {
            return _canExecuteMethod(parameter);
        }

        void ICommand.Execute(object parameter)
        {
            Execute(parameter);
        }

        bool ICommand.CanExecute(object parameter)
        {
            return CanExecute(parameter);
        }
    }
}
