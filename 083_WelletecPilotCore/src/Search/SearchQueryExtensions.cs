using Lucene.Net.Analysis;
using Lucene.Net.Search;
using Lucene.Net.Util;

namespace Welletec.Pilot.Core.Search
{
    public static class SearchQueryExtensions
    {
        /// <summary>
        /// Parses a search string of the object index. Unprefixed terms search DObject.AllText. A
        /// string that cannot be parsed, an empty one included, throws PilotSearchQueryException.
        /// </summary>
        public static Query ParseQuery(this string searchString, Analyzer analyzer)
        {
            var parser = new NumericAwareQueryParser(LuceneVersion.LUCENE_48, FieldNames.ALL_TEXT, analyzer);
            return parser.Parse(searchString);
        }
    }
}
