using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.Bim.ReportCommon
{
    /// <summary>
    /// Works out, from the objects a report is built over, the coordination model and model parts
    /// it loads.
    /// </summary>
    public interface ICoordinationModelLoadingParamsSelector
    {
        ICoordinationModelLoadingParams GetModelParams(IEnumerable<Guid> modelIds);

        Task<ICoordinationModelLoadingParams> GetModelParamsAsync(IEnumerable<Guid> modelIds);
    }
}
