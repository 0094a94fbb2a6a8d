/*
 * Hands out a new designer view model for each report node and reports design as supported.
 * ReportExtension chooses it for desktop and tablet clients.
 */
using Welletec.Pilot.EnterpriseFeatures.Reports.Designer;
using Welletec.Pilot.Pilot.Reports;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Reports;

namespace Welletec.Pilot.EnterpriseFeatures.Reports
{
	internal class ReportDesignService : IReportDesignService
	{
		public bool IsSupported => true;


		public IReportContent GetReportDesigner(IDataObject reportNode)
		{
			var content = new ReportDesignerViewModel(reportNode);
			return content;
		}
	}
}
