/*
 * Supplies a search index for a storage file; it is disposable.
 */
using System;
using Welletec.Pilot.Core.Search;

namespace Welletec.Pilot.Server
{
    internal interface ISearchIndexPool : IDisposable
    {
        ISearchIndex GetSearchIndex(string storageFile);
    }
}
