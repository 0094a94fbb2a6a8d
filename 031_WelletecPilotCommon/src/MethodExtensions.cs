using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Welletec.Pilot.Common
{
    public static class MethodExtensions
    {
        /// <summary>
        /// The method of the given type that the expression calls, as a generic method definition
        /// when it is generic, so it can be made for other type arguments (MakeGenericMethod).
        /// The body must be a method call.
        /// </summary>
        public static MethodInfo GetMethod(Type type, Expression<Action> call)
        {
            var method = ((MethodCallExpression)call.Body).Method;
            return method.IsGenericMethod ? method.GetGenericMethodDefinition() : method;
        }
    }
}
