/*
 * Forwards the pending-changes check and the commit straight to a Lucene IndexWriter, so code such
 * as the background committer needs only IIndexWriter.
 */
using System;
using Lucene.Net.Index;

namespace Welletec.Pilot.Core.Search
{
    /// <summary>
    /// Exposes a Lucene IndexWriter through IIndexWriter.
    /// </summary>
    internal class IndexWriterWrapper : IIndexWriter
    {
        private readonly IndexWriter _writer;

        public IndexWriterWrapper(IndexWriter writer)
        {
            // A null writer fails here, not at the first forwarded call.
            _writer = writer ?? throw new ArgumentNullException(nameof(writer));
        }

        public bool HasUncommittedChanges()
        {
            return _writer.HasUncommittedChanges();
        }

        public void Commit()
        {
            _writer.Commit();
        }
    }
}
