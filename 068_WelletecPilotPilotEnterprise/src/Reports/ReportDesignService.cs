/*
 * Hands out a new ReportDesignerViewModel for every report node it is asked about, and always says
 * designing is supported.
 */
using Welletec.Pilot.Client.Reports.ReportPreview;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.PilotEnterprise.Reports.Designer;
using Welletec.Pilot.Pilot.Reports;

namespace Welletec.Pilot.PilotEnterprise.Reports
{
    internal class ReportDesignService : IReportDesignService
    {
        public bool IsSupported => true;

        public IReportContent GetReportDesigner(IObjectNodeViewModel reportNode)
        {
            // Nothing is cached, so each caller gets its own view model.
            return new ReportDesignerViewModel(reportNode);
        }
    }
}
