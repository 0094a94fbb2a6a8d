using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// A property named by an expression (x => x.Title), as the lists' sort and group menus list
    /// them; equal by name, which is what a list's sort state stores.
    /// </summary>
    public sealed class PropertyDescription : IEquatable<PropertyDescription>
    {
        private PropertyDescription(string name, Type type = null)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }

        /// <summary>
        /// The type of the property (or field) read; the task lists group dates by range with it.
        /// </summary>
        public Type Type { get; }

        /// <summary>
        /// The property a lambda reads; a value-type property comes wrapped in a conversion to
        /// object, which is looked through. Anything but a property or field access throws.
        /// </summary>
        public static PropertyDescription FromPropExpression<T>(Expression<Func<T, object>> expression)
        {
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));

            var body = expression.Body;
            if (body is UnaryExpression unary && (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked))
                body = unary.Operand;

            if (body is MemberExpression member)
                return new PropertyDescription(member.Member.Name, (member.Member as PropertyInfo)?.PropertyType ?? (member.Member as FieldInfo)?.FieldType);

            throw new ArgumentException($"'{expression}' does not read a property", nameof(expression));
        }

        public bool Equals(PropertyDescription other)
        {
            return other != null && string.Equals(Name, other.Name, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PropertyDescription);
        }

        public override int GetHashCode()
        {
            return StringComparer.Ordinal.GetHashCode(Name);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
