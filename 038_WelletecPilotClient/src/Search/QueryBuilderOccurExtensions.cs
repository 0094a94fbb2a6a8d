using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using ISearchTerm = Welletec.Pilot.SDK.ISearchTerm;

namespace Welletec.Pilot.Common.Search
{
    /// <summary>
    /// Adds a search box term to a query with the occur its token carries ("-" before a term
    /// makes it MustNot): one term, or any one of several.
    /// </summary>
    public static class QueryBuilderOccurExtensions
    {
        public static IQueryBuilder Add(this IQueryBuilder builder, ISearchTerm term, TermOccur occur = TermOccur.Must)
        {
            return occur == TermOccur.MustNot ? builder.MustNot(term) : builder.Must(term);
        }

        public static IQueryBuilder AddAnyOf(this IQueryBuilder builder, ISearchTerm[] terms, TermOccur occur = TermOccur.Must)
        {
            return occur == TermOccur.MustNot ? builder.MustNotAnyOf(terms) : builder.MustAnyOf(terms);
        }
    }
}
