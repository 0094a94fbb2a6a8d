/*
 * Lets a host read a designer's report state and ask it to save.
 */
using DevExpress.XtraReports.UserDesigner;

namespace Welletec.Pilot.PilotEnterprise.Reports.Designer
{
    public interface IReportDesignerControl
    {
        ReportState ReportState { get; }
        void Save();
    }
}
