/*
 * Carries the identifiers a report needs to load a coordination model: its project, the
 * coordination model itself and the model parts the report covers.
 */
using System;
using Welletec.Pilot.Bim.ReportCommon;

namespace Welletec.Pilot.BimViewer.Reports.FastReports
{
    internal class CoordinationModelLoadingParams : ICoordinationModelLoadingParams
    {
        public Guid ProjectId { get; set; }

        public Guid CoordModelId { get; set; }

        public Guid[] ModelPartsForReportIds { get; set; }
    }
}
