/*
 * Creates preview view models for report nodes. Each one gets the report storage passed to the
 * constructor and a new ReportDesignService. The overload without a version file id passes null
 * for it.
 */
using System;
using Welletec.Pilot.Client;
using Welletec.Pilot.Client.Reports;
using IReportStorage = Welletec.Pilot.SDK.Reports.IReportStorage;
using Welletec.Pilot.Client.Reports.ReportPreview;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Pilot.Reports;
using Welletec.Pilot.Pilot.Reports.Preview;

namespace Welletec.Pilot.PilotEnterprise.Reports
{
    internal class ReportPreviewServiceEnterprise : IReportPreviewService
    {
        private readonly IReportStorage _reportStorage;

        public ReportPreviewServiceEnterprise(IReportStorage reportStorage)
        {
            _reportStorage = reportStorage;
        }

        public IReportContent GetReportPreview(IObjectNodeViewModel reportNode)
        {
            // ReportPreviewViewModel decides what a null version file id means.
            return GetReportPreview(reportNode, null);
        }

        public IReportContent GetReportPreview(IObjectNodeViewModel reportNode, Guid? reportVersionFileId)
        {
            // Each call creates a new view model and a new design service; only the storage is
            // shared between calls.
            return new ReportPreviewViewModel(reportNode, reportVersionFileId, _reportStorage, new ReportDesignService());
        }
    }
}
