/*
 * Opens a Lucene file-system index directory, optionally fixing it and logging through log4net,
 * and creates a writer over it.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Index;
using Lucene.Net.Store;
using log4net;

namespace Welletec.Pilot.Core.Search
{
    public interface IIndexFactory
    {
        FSDirectory Create(string indexDirectory, bool fixIndex, ILog logger);
        IndexWriter CreateWriter(FSDirectory index, Analyzer analyzer);
    }
}
