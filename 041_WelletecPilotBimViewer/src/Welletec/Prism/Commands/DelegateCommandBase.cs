/*
 * Base for commands that add to ICommand display data such as caption, hint and icon with change
 * notification, an active flag, and can-execute requeries raised on the thread context where the
 * command was created. Subclasses supply Execute and CanExecute, and the explicit ICommand members
 * forward to them. ObservesPropertyInternal links a property expression to RaiseCanExecuteChanged
 * so that changes to that property make invokers requery.
 */
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.Theme.Tools.Converters;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Windows.Input;
using System.Windows.Media;

namespace Welletec.Prism.Commands
{
    public abstract class DelegateCommandBase : PropertyChangedBase, IRaiseCanExecuteChangedCommand, ICommand, IActiveAware, IDelegateCommandBase
    {
        private bool _isActive;
        /// <summary>
        /// Captured once at construction; null when the command is built on a thread with no
        /// synchronization context, and then the event is always raised on the caller's thread.
        /// </summary>
        private SynchronizationContext _synchronizationContext;
        private string _caption;
        private string _hint;
        private string _uid;
        private string _inputGestureText;
        private ImageSource _icon;
        private bool _isBeta;

        /// <summary>
        /// Holds the text form of each observed expression so the same property cannot be observed
        /// twice.
        /// </summary>
        private readonly HashSet<string> _observedPropertiesExpressions = new HashSet<string>();

        protected DelegateCommandBase()
        {
            _synchronizationContext = SynchronizationContext.Current;
        }

        /// <summary>
        /// Occurs when changes occur that affect whether the command should execute.
        /// </summary>
        public virtual event EventHandler CanExecuteChanged;

        /// <summary>
        /// Raises <see cref="ICommand.CanExecuteChanged"/> on the captured synchronization context so every 
        /// command invoker can requery <see cref="ICommand.CanExecute"/>.
        /// </summary>
        protected virtual void OnCanExecuteChanged()
        {
            // Copying to a local keeps the handler checked for null and the handler called the
            // same, even if subscribers change meanwhile.
            EventHandler handler = this.CanExecuteChanged;
            if (handler != null)
            {
                // From another context the call is posted and returns at once, so handlers run
                // later on the captured context; on the same context they run before this method
                // returns.
                if (_synchronizationContext != null && _synchronizationContext != SynchronizationContext.Current)
                    _synchronizationContext.Post((o) => handler(this, EventArgs.Empty), null);
                else
                    handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises <see cref="DelegateCommandBase.CanExecuteChanged"/> so every 
        /// command invoker can requery to check if the command can execute.
        /// <remarks>Note that this will trigger the execution of <see cref="DelegateCommandBase.CanExecute(object)"/> once for each invoker.</remarks>
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            OnCanExecuteChanged();
        }

        void ICommand.Execute(object parameter)
        {
            Execute(parameter);
        }

        bool ICommand.CanExecute(object parameter)
        {
            return CanExecute(parameter);
        }

        protected internal void ObservesPropertyInternal<T>(Expression<Func<T>> propertyExpression)
        {
            // Duplicates are found by expression text, e.g. observing () => Name twice throws
            // ArgumentException rather than wiring a second observer.
            if (_observedPropertiesExpressions.Contains(propertyExpression.ToString()))
            {
                throw new ArgumentException($"{propertyExpression} is already being observed.", nameof(propertyExpression));
            }
            _observedPropertiesExpressions.Add(propertyExpression.ToString());
            // Each later change of the observed property then calls RaiseCanExecuteChanged.
            PropertyObserver.Observes(propertyExpression, RaiseCanExecuteChanged);
        }

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                // Setting the same value does nothing, so IsActiveChanged fires only on real
                // transitions.
                if (_isActive == value)
                {
                    return;
                }

                _isActive = value;
                OnIsActiveChanged();
            }
        }

        public virtual event EventHandler IsActiveChanged;

        protected virtual void OnIsActiveChanged()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        protected abstract void Execute(object parameter);

        /// <summary>
        /// Determines if the command can be executed.
        /// </summary>
        protected abstract bool CanExecute(object parameter);

        public string Caption
        {
            get { return _caption; }
            set
            {
                // Unlike IsActive, these setters notify even when the value is unchanged.
                _caption = value;
                NotifyOfPropertyChange(nameof(Caption));
            }
        }

        public string Hint
        {
            get { return _hint; }
            set
            {
                _hint = value;
                NotifyOfPropertyChange(nameof(Hint));
            }
        }

        public string Uid
        {
            get { return _uid; }
            set
            {
                _uid = value;
                NotifyOfPropertyChange(nameof(Uid));
            }
        }

        public string InputGestureText
        {
            get { return _inputGestureText; }
            set
            {
                _inputGestureText = value;
                NotifyOfPropertyChange(nameof(InputGestureText));
            }
        }

        public ImageSource Icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                NotifyOfPropertyChange(nameof(Icon));
            }
        }

        public bool IsBeta
        {
            get { return _isBeta; }
            set
            {
                _isBeta = value;
                NotifyOfPropertyChange(nameof(IsBeta));
            }
        }
    }
}
