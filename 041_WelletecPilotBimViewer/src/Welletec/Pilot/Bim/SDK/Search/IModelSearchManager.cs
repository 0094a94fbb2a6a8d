using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.Bim.SDK.Search
{
    /// <summary>
    /// Gives the search service of a model, or of the listed model parts, once it is ready.
    /// </summary>
    public interface IModelSearchManager
    {
        Task<IModelSearchService> GetModelPartsSearchServiceAsync(IEnumerable<Guid> modelPartsIds);

        Task<IModelSearchService> GetModelSearchServiceAsync(Guid modelId);
    }
}
