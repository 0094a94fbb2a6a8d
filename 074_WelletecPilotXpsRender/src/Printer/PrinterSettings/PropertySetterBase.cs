using System;
using System.Linq.Expressions;
using System.Reflection;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.XpsRender.Printer.PrinterSettings
{
    /// <summary>
    /// Settings that take one property's value from other settings of their kind; the batch print
    /// list spreads an edit of its merged settings to every selected document this way.
    /// </summary>
    public abstract class PropertySetterBase : PropertyChangedBase
    {
        /// <summary>
        /// Sets the property the expression names (a member access ending in it) to its value in source.
        /// </summary>
        public void SetProperty<T>(Expression<Func<T>> propertyExpression, PropertySetterBase source)
        {
            var member = (MemberExpression)propertyExpression.Body;
            var property = GetType().GetProperty(member.Member.Name, BindingFlags.Public | BindingFlags.Instance);
            if (property == null || !property.CanWrite || !property.CanRead || !property.DeclaringType.IsInstanceOfType(source))
                return;

            property.SetValue(this, property.GetValue(source));
        }
    }
}
