using System.Collections.Generic;

namespace Welletec.Pilot.DataClasses
{
    public static class FastExtensions
    {
        /// <summary>
        /// The items of first that are not in second, in their order, each once: like
        /// Enumerable.Except, but done with one hash set and at once rather than lazily.
        /// </summary>
        public static List<T> FastExcept<T>(IReadOnlyList<T> first, IEnumerable<T> second)
        {
            var seen = new HashSet<T>(second);
            var result = new List<T>(first.Count);
            foreach (var item in first)
            {
                if (seen.Add(item))
                    result.Add(item);
            }
            return result;
        }
    }
}
