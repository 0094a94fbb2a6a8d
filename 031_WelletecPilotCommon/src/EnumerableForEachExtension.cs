using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Common
{
    public static class EnumerableForEachExtension
    {
        /// <summary>
        /// Runs the action on each item in order. Lists keep their own ForEach; this serves the
        /// other sequences (collections, read-only collections, dictionary values).
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }
    }
}
