/*
 * Turns a byte-array task into a Task<T> whose T is known only as a run-time Type, so a caller
 * holding just that Type can hand back a properly typed task.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Welletec.Pilot.Transport
{
    public static class TaskReflectionExtensions
    {
        public static object Decorate(this Task<byte[]> task, Type returnType, Func<byte[], object> decorator)
        {
            // Closing CastImpl over returnType makes the returned object a Task<returnType>.
            var castMethod = typeof(TaskReflectionExtensions).GetMethod(nameof(CastImpl), BindingFlags.Static | BindingFlags.NonPublic).MakeGenericMethod(returnType);
            return castMethod.Invoke(null, new object[] { task, decorator });
        }

        private static async Task<TResult> CastImpl<TResult>(Task<byte[]> task, Func<byte[], object> decorator)
        {
            var result = await task;
            // If the decorator returns a value that is not a TResult, the returned task faults
            // with InvalidCastException.
            return (TResult)decorator(result);
        }
    }
}
