using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    /// <summary>
    /// Adds search box terms to an SDK query with the occur their tokens carry ("-" before a term
    /// makes it MustNot), and picks the query an attribute's terms go to.
    /// </summary>
    internal static class QueryBuilderExtensions
    {
        public static IQueryBuilder Add(this IQueryBuilder builder, ISearchTerm term, TermOccur occur)
        {
            return occur == TermOccur.MustNot ? builder.MustNot(term) : builder.Must(term);
        }

        public static IQueryBuilder AddAnyOf(this IQueryBuilder builder, ISearchTerm[] terms, TermOccur occur)
        {
            return occur == TermOccur.MustNot ? builder.MustNotAnyOf(terms) : builder.MustAnyOf(terms);
        }

        /// <summary>
        /// The attribute's own terms go to the attributes query. An inherited attribute
        /// ("name @ context") is searched by its name in a query of its own, made by the search
        /// service and added to the context queries.
        /// </summary>
        public static (string AttribName, IQueryBuilder QueryBuilder) MapQueryBuilder(
            string attributeName,
            IQueryBuilder attributesQueryBuilder,
            List<IQueryBuilder> contextQueryBuilders,
            ISearchService searchService)
        {
            var separatorIndex = attributeName?.IndexOf(SearchExpressionContextBase.INHERITED_ATTRIBUTE_SEPARATOR, StringComparison.Ordinal) ?? -1;
            if (separatorIndex < 0)
                return (attributeName, attributesQueryBuilder);

            var contextQueryBuilder = searchService.GetEmptyQueryBuilder();
            contextQueryBuilders.Add(contextQueryBuilder);
            return (attributeName.Substring(0, separatorIndex), contextQueryBuilder);
        }

        /// <summary>
        /// Groups attribute value tokens by the attribute they follow (the name the attribute name
        /// token left in their context) and by their occur; each group's terms go to the query
        /// MapQueryBuilder picks for the attribute.
        /// </summary>
        public static IEnumerable<IGrouping<(string AttributeName, TermOccur Occur, IQueryBuilder QueryBuilder), T>> GroupByAttributeAndOccur<T>(
            this IEnumerable<T> tokens,
            IQueryBuilder attributesQueryBuilder,
            List<IQueryBuilder> contextQueryBuilders,
            ISearchService searchService)
            where T : IToken
        {
            return tokens
                   .GroupBy(x => (AttributeName: x.Context["AttributeNameTokenBase"].Value as string, Occur: x.Context.GetTermOccur()))
                   .SelectMany(group =>
                   {
                       var item = MapQueryBuilder(group.Key.AttributeName, attributesQueryBuilder, contextQueryBuilders, searchService);
                       return group.GroupBy(x => (AttributeName: item.AttribName, Occur: group.Key.Occur, QueryBuilder: item.QueryBuilder));
                   })
                   .ToList();
        }
    }
}
