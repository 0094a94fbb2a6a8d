/*
 * Describes a search condition on a named field that can be rendered as a Lucene query string.
 */
namespace Welletec.Pilot.Client.Search
{
    using System.Diagnostics.Contracts;

    public interface ISearchTerm
    {
        string FieldName { get; }

        string ToLuceneString();
    }
}
