using System;
using System.Collections.Generic;
using Welletec.Pilot.Bim.Search.SDK.Searchers;
using Welletec.Pilot.Bim.Search.SDK.Serialization;

namespace Welletec.Pilot.Bim.SDK.Search
{
    /// <summary>
    /// Searches the loaded model parts with a search set and tells the properties their elements
    /// carry; n limits the number of elements found.
    /// </summary>
    public interface IModelSearchService : IModelSearchPropertiesProvider
    {
        IEnumerable<IModelElementId> Search(SearchSetState searchSetState, int n);
    }
}
