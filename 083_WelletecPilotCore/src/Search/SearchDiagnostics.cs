using Lucene.Net.Search;

namespace Welletec.Pilot.Core.Search
{
    /// <summary>
    /// Text of a query for log messages. Long queries are cut so one failed search cannot flood
    /// the log.
    /// </summary>
    internal static class SearchDiagnostics
    {
        private const int MAX_LENGTH = 2000;

        public static string Describe(Query query)
        {
            if (query == null)
                return "<no query>";

            var text = $"{query.GetType().Name}: {query}";
            return text.Length <= MAX_LENGTH ? text : text.Substring(0, MAX_LENGTH) + "...";
        }
    }
}
