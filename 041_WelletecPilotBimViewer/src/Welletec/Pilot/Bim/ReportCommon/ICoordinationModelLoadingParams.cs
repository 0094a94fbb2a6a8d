using System;

namespace Welletec.Pilot.Bim.ReportCommon
{
    /// <summary>
    /// The project, the coordination model and the model parts a report loads.
    /// </summary>
    public interface ICoordinationModelLoadingParams
    {
        Guid ProjectId { get; }

        Guid CoordModelId { get; }

        Guid[] ModelPartsForReportIds { get; }
    }
}
