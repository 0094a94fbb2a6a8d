/*
 * Tests whether one object matches a search string by indexing it alone in a temporary in-memory
 * Lucene index and running the parsed query against that index. The same analyzer is used for
 * indexing and for parsing the query.
 */
using Welletec.Pilot.DataClasses;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Queries;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Util;

namespace Welletec.Pilot.Core.Search
{
    public static class ObjectMatchFilterSearchStringChecker
    {
        public static bool IsMatch(INObject obj, string searchString)
        {
            using(var analyzer = SearchIndex.CreateAnalyzer())
            using(var ramDir = new RAMDirectory())
            using(var writer = new IndexWriter(ramDir, new IndexWriterConfig(LuceneVersion.LUCENE_48, analyzer)))
            {
                var document = new Document();
                document.Fill(obj);
                writer.AddDocument(document);
                // The commit must come before DirectoryReader.Open, or the reader would see no
                // document.
                writer.Commit();
                var query = searchString.ParseQuery(analyzer);
                using(var reader = DirectoryReader.Open(ramDir))
                {
                    var searcher = new IndexSearcher(reader);
                    var searchResult = searcher.Search(query, 1);
                    // The index holds exactly one document, so one hit means the object matches.
                    return searchResult.TotalHits == 1;
                }
            }
        }
    }
}
