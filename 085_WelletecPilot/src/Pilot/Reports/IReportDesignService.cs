/*
 * Declares a service that reports whether design is supported and returns an IReportContent
 * designer for a report IDataObject node.
 */
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Reports;

namespace Welletec.Pilot.Pilot.Reports
{
    public interface IReportDesignService
    {
        bool IsSupported { get; }

        IReportContent GetReportDesigner(IDataObject reportNode);
    }
}
