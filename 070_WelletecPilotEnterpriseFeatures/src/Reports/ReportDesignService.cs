using Welletec.Pilot.Pilot.Reports;
using Welletec.Pilot.Client.Reports.ReportPreview;
using Welletec.Pilot.ClientCore;

namespace Welletec.Pilot.EnterpriseFeatures.Reports
{
    /// <summary>
    /// Implementation of IReportDesignService that provides access to report design services.
    /// </summary>
    internal class ReportDesignService : IReportDesignService
    {
        /// <summary>
        /// Gets whether the service is supported in the current environment.
        /// </summary>
        public bool IsSupported => true;

        /// <summary>
        /// Gets the report designer content.
        /// </summary>
        /// <param name="reportNode">Report node.</param>
        /// <returns>Report designer content.</returns>
        public IReportContent GetReportDesigner(IObjectNodeViewModel reportNode)
        {
            // Each call builds a new designer view model for the given node, so no designer state
            // is shared between calls. Because IsSupported is always true, callers never need a
            // fallback here.
            return new Designer.ReportDesignerViewModel(reportNode);
        }
    }
}
