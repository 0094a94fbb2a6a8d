/*
 * Wraps delegates as commands. The public typed Execute and CanExecute call the delegates
 * directly, and the base class's object-parameter overrides route to them, casting in the generic
 * form. The constructor rejects a null execute delegate, while a null can-execute delegate lets
 * the command always run. PropertyObserver attaches an action to the change notifications of the
 * object that owns an expression's member.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Welletec.Prism.Commands
{
    /// <summary>
    /// A command that calls its execute delegate, and asks its can-execute delegate (none: always).
    /// </summary>
    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action _executeMethod;
        private readonly Func<bool> _canExecuteMethod;

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod = null)
        {
            // Failing at construction means Execute never has to test the delegate.
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecuteMethod = canExecuteMethod;
        }

        public void Execute()
        {
            _executeMethod();
        }

        public bool CanExecute()
        {
            return _canExecuteMethod == null || _canExecuteMethod();
        }

        /// <summary>
        /// Returns the same command so calls can be chained after construction.
        /// </summary>
        public DelegateCommand ObservesProperty<T>(Expression<Func<T>> propertyExpression)
        {
            ObservesPropertyInternal(propertyExpression);
            return this;
        }

        protected override void Execute(object parameter)
        {
            Execute();
        }

        protected override bool CanExecute(object parameter)
        {
            return CanExecute();
        }
    }

    /// <summary>
    /// A command whose delegates take the command parameter, cast to T.
    /// </summary>
    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> _executeMethod;
        private readonly Func<T, bool> _canExecuteMethod;

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod = null)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecuteMethod = canExecuteMethod;
        }

        public void Execute(T parameter)
        {
            _executeMethod(parameter);
        }

        public bool CanExecute(T parameter)
        {
            return _canExecuteMethod == null || _canExecuteMethod(parameter);
        }

        protected override void Execute(object parameter)
        {
            // The parameter is cast to T. An object of another type throws InvalidCastException,
            // and null throws when T is a non-nullable value type.
            Execute((T)parameter);
        }

        protected override bool CanExecute(object parameter)
        {
            return CanExecute((T)parameter);
        }
    }

    /// <summary>
    /// Calls an action when the property an expression names (() => owner.Property) changes on its
    /// owner.
    /// </summary>
    internal static class PropertyObserver
    {
        public static void Observes<T>(Expression<Func<T>> propertyExpression, Action action)
        {
            // Only a bare member access is accepted; a method call or a conversion in the body is
            // rejected.
            if (!(propertyExpression.Body is MemberExpression member))
                throw new NotSupportedException($"{propertyExpression} does not name a property.");
            // The owner is evaluated once, now: for () => a.B.C it is a.B as it is at this call,
            // so a later change of a.B is not followed. A static property has no owner, and
            // nothing is subscribed.
            var owner = member.Expression == null ? null : Expression.Lambda(member.Expression).Compile().DynamicInvoke();
            // An owner that does not implement INotifyPropertyChanged is ignored without error.
            if (owner is INotifyPropertyChanged notifying)
            {
                var name = member.Member.Name;
                notifying.PropertyChanged += (sender, args) =>
                {
                    // A null or empty property name means all properties changed, so the action
                    // runs then too.
                    if (args.PropertyName == name || string.IsNullOrEmpty(args.PropertyName))
                        action();
                };
            }
        }
    }
}
