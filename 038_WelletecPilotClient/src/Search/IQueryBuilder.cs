/*
 * Each method adds a condition and returns a builder, so calls chain: required, forbidden, any of
 * several, or none of several terms.
 */
namespace Welletec.Pilot.Client.Search
{
    /// <summary>
    ///     Builds boolean queries.
    /// </summary>
    public interface IQueryBuilder
    {
        IQueryBuilder Must(ISearchTerm term);

        IQueryBuilder MustNot(ISearchTerm term);

        IQueryBuilder MustAnyOf(params ISearchTerm[] terms);

        IQueryBuilder MustNotAnyOf(params ISearchTerm[] terms);
    }
}
