/*
 * Opens a Lucene file-system index directory without taking a lock, can check and repair it first,
 * and builds writers for that directory. Create runs before CreateWriter, whose index argument is
 * the directory Create returned.
 */
using System.IO;
using Lucene.Net.Analysis;
using Lucene.Net.Index;
using Lucene.Net.Store;
using Lucene.Net.Util;
using log4net;

namespace Welletec.Pilot.Core.Search
{
    public class IndexFactory : IIndexFactory
    {
        public FSDirectory Create(string indexDirectory, bool fixIndex, ILog logger)
        {
            // With NoLockFactory Lucene keeps no lock file in the directory, so any exclusion
            // between writers has to come from the callers.
            var index = FSDirectory.Open(new DirectoryInfo(indexDirectory), NoLockFactory.GetNoLockFactory());

            if (fixIndex)
            {
                var checkIndex = new CheckIndex(index);
                CheckIndex.Status status = checkIndex.DoCheckIndex();
                if (status.Clean)
                {
                    logger.Info("Index is OK.");
                }
                else
                {
                    logger.Info($"Index is corrupted. Number of bad segments: {status.NumBadSegments}. Trying to fix index...");
                    // FixIndex drops the bad segments that the check reported, and the documents
                    // held in them leave the index.
                    checkIndex.FixIndex(status);
                    logger.Info("FixIndex completed");
                }
            }

            return index;
        }

        public IndexWriter CreateWriter(FSDirectory index, Analyzer analyzer)
        {
            var conf = new IndexWriterConfig(LuceneVersion.LUCENE_48, analyzer);
            conf.OpenMode = OpenMode.CREATE_OR_APPEND;
            conf.RAMBufferSizeMB = 256.0d;
            // With flushing by document count turned off, buffered documents are written out when
            // the 256 MB RAM buffer fills or on commit.
            conf.MaxBufferedDocs = IndexWriterConfig.DISABLE_AUTO_FLUSH;
            conf.UseCompoundFile = false;

            return new IndexWriter(index, conf);
        }
    }
}
