/*
 * Adds an Apply extension that runs the given action on each item of a sequence, in enumeration
 * order.
 */
namespace Welletec.Pilot.PluginLoader.ClientHost
{
    using System;
    using System.Collections.Generic;

    internal static class EnumerableExtensions
    {
        public static void Apply<T>(this IEnumerable<T> enumerable, Action<T> action)
        {
            foreach (var item in enumerable)
            {
                action(item);
            }
        }
    }
}
