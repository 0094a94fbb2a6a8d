using System;
using Welletec.Pilot.Client;
using Welletec.Pilot.Client.Reports;
using IReportStorage = Welletec.Pilot.SDK.Reports.IReportStorage;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Pilot.Reports.Preview;
using Welletec.Pilot.Client.Reports.ReportPreview;
using Welletec.Pilot.Pilot.Reports;

namespace Welletec.Pilot.EnterpriseFeatures.Reports
{
    /// <summary>
    /// Enterprise version of the report preview service.
    /// </summary>
    internal class ReportPreviewServiceEnterprise : IReportPreviewService
    {
        private readonly IReportStorage _reportStorage;

        /// <summary>
        /// Creates new instance of <see cref="ReportPreviewServiceEnterprise"/>.
        /// </summary>
        /// <param name="reportStorage">Report template storage.</param>
        public ReportPreviewServiceEnterprise(IReportStorage reportStorage)
        {
            // Stored as given. This service never reads it, only hands it on to each preview.
            _reportStorage = reportStorage;
        }

        /// <summary>
        /// Show preview for report template.
        /// </summary>
        /// <param name="reportNode">Report node.</param>
        /// <returns>Report preview content.</returns>
        public IReportContent GetReportPreview(IObjectNodeViewModel reportNode)
        {
            // Passing null selects the current version rather than an earlier one.
            return GetReportPreview(reportNode, null);
        }

        /// <summary>
        /// Show preview for specified version of report template.
        /// </summary>
        /// <param name="reportNode">Report node.</param>
        /// <param name="reportVersionFileId">Version to preview file Id. <c>Null</c> if preview for current version is required.</param>
        /// <returns>Report preview content.</returns>
        public IReportContent GetReportPreview(IObjectNodeViewModel reportNode, Guid? reportVersionFileId)
        {
            // A fresh ReportDesignService goes to every preview so the preview can open the
            // designer. The storage passed to the constructor is shared by all previews. A null
            // version id previews the current template.
            return new ReportPreviewViewModel(reportNode, reportVersionFileId, _reportStorage, new ReportDesignService());
        }
    }
}
