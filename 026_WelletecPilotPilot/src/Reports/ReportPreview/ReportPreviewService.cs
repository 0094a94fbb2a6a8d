/*
 * Creates report preview view models from a report node, an optional report version file id and
 * the storage given at construction. Every preview is given a NotSupportedReportDesignService, so
 * design is reported as unsupported.
 */
namespace Welletec.Pilot.Pilot.Reports.ReportPreview
{
    using System;
    using Client;
    using Client.Reports;
    using IReportStorage = Welletec.Pilot.SDK.Reports.IReportStorage;
    using Client.Reports.ReportPreview;
    using ClientCore;
    using Reports.Preview;

    internal class ReportPreviewService : IReportPreviewService
    {
        private readonly IReportStorage _reportStorage;

        public ReportPreviewService(IReportStorage reportStorage)
        {
            _reportStorage = reportStorage;
        }

        public IReportContent GetReportPreview(IObjectNodeViewModel reportNode)
        {
            // Passes a null version file id on to the view model.
            return GetReportPreview(reportNode, null);
        }

        public IReportContent GetReportPreview(IObjectNodeViewModel reportNode, Guid? reportVersionFileId)
        {
            return new ReportPreviewViewModel(reportNode, reportVersionFileId, _reportStorage, new NotSupportedReportDesignService());
        }
    }
}
