/*
 * Disposable base index with its Lucene analyzer, folder, clearing and a commit event.
 */
using System;
using Lucene.Net.Analysis;

namespace Welletec.Pilot.Core.Search
{
    public interface ISearchIndex: IDisposable
    {
        Analyzer Analyzer { get; }

        string IndexFolder { get; }

        void Clear();

        event EventHandler OnCommit;
    }
}
