/*
 * Raises PropertyChanged for a property named by a lambda such as () => Title. The name is read
 * from the expression tree rather than a string literal. Nothing happens when no handler is
 * subscribed.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Welletec.Pilot.MyAdmin
{
    public static class PropertyExtensions
    {
        public static void NotifyOfPropertyChanged<T>(this INotifyPropertyChanged sender,
                                                              Expression<Func<T>> propertyExpression,
                                                              PropertyChangedEventHandler eventHandler)
        {
            if (eventHandler == null)
                return;

            // The cast throws InvalidCastException if the lambda body is not a plain member
            // access, for example () => a + b.
            var memberExpression = (MemberExpression)propertyExpression.Body;
            eventHandler(sender, new PropertyChangedEventArgs(memberExpression.Member.Name));
        }
    }
}
