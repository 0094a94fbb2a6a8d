/*
 * Decides whether a bookmark node matches a search text: the filter is split on spaces and the
 * node's title must contain every word, ignoring case.
 */
using System;
using System.Linq;
using System.Windows.Markup;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.XpsRender.Bookmarks
{
    class BookmarkFilterRule : MarkupExtension, IFilterRule
    {
        /// <summary>
        /// Returning itself lets the rule be declared directly in XAML.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public bool Matches(object obj, string filter)
        {
            return CalcMatchesFilter((BookmarkNode)obj, filter);
        }

        public static bool CalcMatchesFilter(BookmarkNode node, string filter)
        {
            // An empty filter throws rather than matching everything.
            if (string.IsNullOrEmpty(filter))
                throw new InvalidOperationException("Filter is empty");

            // Example: "intro page" matches "Page 1 Introduction", since word order does not
            // matter; a node without a title never matches.
            return filter.Split(new [] {' '}, StringSplitOptions.RemoveEmptyEntries)
                .All(filterPart => ContainsText(node, filterPart));
        }

        private static bool ContainsText(BookmarkNode node, string text)
        {
            if (node.Title == null)
            {
                return false;
            }

            return node.Title.IndexOf(text, StringComparison.InvariantCultureIgnoreCase) != -1;
        }
    }
}
