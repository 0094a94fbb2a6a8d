using System;
using System.Linq.Expressions;

namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// A property named by an expression (x => x.Title), as the lists' sort and group menus list
    /// them; equal by name, which is what a list's sort state stores.
    /// </summary>
    public sealed class PropertyDescription : IEquatable<PropertyDescription>
    {
        private PropertyDescription(string name)
        {
            Name = name;
        }

        public string Name { get; }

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
                return new PropertyDescription(member.Member.Name);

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
