using System;
using System.Collections.Generic;
using Welletec.Pilot.Bim.SDK.Search;

namespace Welletec.Pilot.Bim.ReportCommon
{
    /// <summary>
    /// The model search services a report searches with, handed out synchronously.
    /// </summary>
    public interface IReportModelSearchManager
    {
        IModelSearchService GetModelPartsSearchService(IEnumerable<Guid> modelPartsIds);

        IModelSearchService GetModelSearchService(Guid modelId);
    }
}
