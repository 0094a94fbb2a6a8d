using ISearchTerm = Welletec.Pilot.SDK.ISearchTerm;

namespace Welletec.Pilot.Common.Search
{
    /// <summary>
    /// Collects required and excluded search terms into one Lucene query. Each call returns the
    /// builder so calls can be chained.
    /// </summary>
    public interface IQueryBuilder
    {
        IQueryBuilder Must(ISearchTerm term);

        IQueryBuilder MustNot(ISearchTerm term);

        IQueryBuilder MustAnyOf(params ISearchTerm[] terms);

        IQueryBuilder MustNotAnyOf(params ISearchTerm[] terms);

        IQueryBuilder WithTypeFilter(string typeFilter);

        /// <summary>
        /// The query text and the type filter, which is null unless one was set.
        /// </summary>
        (string query, string typeFilter) Build();
    }
}
