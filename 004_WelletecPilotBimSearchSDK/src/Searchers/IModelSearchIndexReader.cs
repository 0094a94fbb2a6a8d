using System;
using System.Collections.Generic;
using Welletec.Pilot.Bim.Search.SDK.ModelProperties;
using Welletec.Pilot.Bim.Search.SDK.Serialization;

namespace Welletec.Pilot.Bim.Search.SDK.Searchers
{
    /// <summary>
    /// Searches the index files of several model parts with one search set.
    /// </summary>
    public interface IModelSearchIndexReader : IDisposable
    {
        void AddIndex(Guid modelPartId, string modelPartIndexBmFile);

        void RemoveIndex(Guid modelPartId);

        IEnumerable<ModelSearchResult> Search(SearchSetState searchSetState, int n = 10);

        IEnumerable<ModelSearchResult> Search(SearchSetState searchSetState, IEnumerable<Guid> modelPartIdsToSearchIn, int n = 10);
    }

    /// <summary>
    /// The properties found in the indexes, for offering them in search conditions.
    /// </summary>
    public interface IModelSearchPropertiesProvider
    {
        IReadOnlyCollection<ModelSearchProperty> GetSearchProperties();

        IReadOnlyDictionary<Guid, IEnumerable<ModelSearchProperty>> GetSearchPropertiesByModelParts(IEnumerable<Guid> modelPartIds);
    }
}
