/*
 * Reads one named public property of T from an object. The property is looked up once in the
 * constructor and compiled into a getter delegate, so each Resolve is a plain delegate call
 * instead of a reflection lookup.
 */
using System;
using Welletec.Pilot.Common;


// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.VisualElements.Tools
{
    public class DelegatePropertyResolver<T> : IPropertyResolver
    {
        private readonly Func<T, object> _getter;

        public DelegatePropertyResolver(string propertyName)
        {
            var propertyInfo = typeof (T).GetProperty(propertyName);
            // A wrong property name fails here, when the resolver is created, not later on the
            // first Resolve.
            if (propertyInfo == null)
                throw new InvalidOperationException("Property " + propertyName + " not found on type " + typeof (T).Name);

            _getter = FastDelegate.ConvertPropertyToDelegate<T>(propertyInfo);
        }

        #region Implementation of IPropertyResolver

        public object Resolve(object obj)
        {
            // The cast throws InvalidCastException when obj is not a T.
            return _getter((T) obj);
        }

        #endregion
    }
}
