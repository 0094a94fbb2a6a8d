using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK.Reports;

namespace Welletec.Pilot.Pilot.FastReports
{
    /// <summary>
    /// Makes the client's own report extension, the FastReport one, which the report extension
    /// aggregator asks after the plugins' extensions.
    /// </summary>
    public class FastReportExtensionFactory
    {
        public IReportExtension2 Create(IReportStorage reportStorage, ClientFeatures clientFeatures, IContextWrapper contextWrapper)
        {
            return new FastReportExtension(reportStorage);
        }
    }
}
