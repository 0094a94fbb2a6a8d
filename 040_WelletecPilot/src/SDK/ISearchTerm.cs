/*
 * A search term knows its field and renders itself as Lucene query text.
 */
namespace Welletec.Pilot.SDK
{
    public interface ISearchTerm
    {
        string FieldName { get; }
        string ToLuceneString();
    }
}
