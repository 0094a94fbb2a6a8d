using System;
using System.Linq.Expressions;

namespace Welletec.Pilot.PilotICE
{
    /// <summary>
    /// The name of the property a lambda reads (v => v.SavedState gives "SavedState"), as the
    /// settings serializer keys default values by property name.
    /// </summary>
    internal static class Properties
    {
        public static string GetName<T>(Expression<Func<T, object>> property)
        {
            var body = property.Body;
            if (body is UnaryExpression unary && unary.NodeType == ExpressionType.Convert)
                body = unary.Operand;
            return ((MemberExpression)body).Member.Name;
        }
    }
}
