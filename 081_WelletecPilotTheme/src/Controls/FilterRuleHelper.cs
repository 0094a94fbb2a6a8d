/*
 * Matches an object against a filter whose space-separated words must each pass a caller-supplied
 * text check.
 */
using System;
using System.Linq;

namespace Welletec.Pilot.Theme.Controls
{
    public static class FilterRuleHelper
    {
        public static bool MatchesByWords<T>(T obj, string filter, Func<T, string, bool> containsTextFunc)
        {
            // An empty or all-space filter gives no words, so All returns true.
            return filter.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries)
                .All(filterPart => containsTextFunc(obj, filterPart));
        }
    }
}
