/*
 * Extracts a model part's search index file into local storage and cleans up on disposal.
 */
using System;
using Welletec.Pilot.Bim.DataProvider.Data.Interfaces;

namespace Welletec.Pilot.Bim.DataProvider.Search
{
    public interface ISearchIndexStorage : IDisposable
    {
        IndexBmFile ExtractIndexes(Guid modelPartId, string displayName, IDataFile indexFile);
    }
}
