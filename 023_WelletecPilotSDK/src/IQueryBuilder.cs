using System;
using System.ComponentModel;

namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// Builds a search query from terms; each call adds to the query and returns the same builder.
    /// </summary>
    public interface IQueryBuilder
    {
        IQueryBuilder Must(ISearchTerm term);
        IQueryBuilder MustNot(ISearchTerm term);
        IQueryBuilder SortBy(INamedField field, ListSortDirection direction);
        IQueryBuilder MaxResults(int result);
        IQueryBuilder InContext(Guid id);
        IQueryBuilder AppendPlainQuery(string luceneQuery);
        IQueryBuilder WithTypeFilter(string typeFilter);
        IQueryBuilder MustAnyOf(params ISearchTerm[] terms);
        IQueryBuilder MustNotAnyOf(params ISearchTerm[] terms);
        (string, string) Build();
    }
}
