using Welletec.Pilot.Core.Search.QueryRunner;
using Lucene.Net.Analysis;

namespace Welletec.Pilot.Core.Search
{
    /// <summary>
    /// The object search index: the analyzer its documents and queries share, and the limit on
    /// hits a search collects.
    /// </summary>
    public partial class SearchIndex
    {
        /// <summary>
        /// Hits collected when a search gives no positive limit, and the most any search collects.
        /// </summary>
        public const int MAX_COUNT_LIMIT = 10000;

        /// <summary>
        /// The analyzer of the object index. The in-memory query runners use the same one, so a
        /// query matches a single object exactly as it matches the index.
        /// </summary>
        public static Analyzer CreateAnalyzer()
        {
            return ObjectQueryRunner.CreateAnalyzer();
        }

        /// <summary>
        /// The number of hits a search asking for maxResults collects: maxResults itself, or
        /// MAX_COUNT_LIMIT when maxResults is zero, negative or larger.
        /// </summary>
        public static int CountLimit(int maxResults)
        {
            if (maxResults <= 0 || maxResults > MAX_COUNT_LIMIT)
                return MAX_COUNT_LIMIT;
            return maxResults;
        }
    }
}
