/*
 * Contract for building a search set from objects' stored search requests and running it to get
 * the matching node ids for each model part.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Bim.Search.SDK.Serialization;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.CollisionDetector
{
    public interface IBimCollisionDetectorSearchEngine
    {
        SearchSetState BuildSearchSet(List<INObject> source);
        Dictionary<Guid, HashSet<IfcNodeId>> GetSearchResult(List<INObject> searchSetSource);
    }
}
