/*
 * Declares whether report design is supported and supplies designer content for a given report
 * node.
 */
namespace Welletec.Pilot.Pilot.Reports
{
    using Welletec.Pilot.Client.Reports.ReportPreview;
    using Welletec.Pilot.ClientCore;

    public interface IReportDesignService
    {
        bool IsSupported { get; }

        IReportContent GetReportDesigner(IObjectNodeViewModel reportNode);
    }
}
