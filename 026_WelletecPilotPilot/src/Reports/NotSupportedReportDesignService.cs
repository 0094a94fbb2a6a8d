/*
 * Design service that reports itself unsupported and throws NotSupportedException if a designer is
 * requested anyway.
 */
namespace Welletec.Pilot.Pilot.Reports
{
    using System;
    using Client.Reports.ReportPreview;
    using ClientCore;

    internal class NotSupportedReportDesignService : IReportDesignService
    {
        public bool IsSupported => false;

        public IReportContent GetReportDesigner(IObjectNodeViewModel reportNode)
        {
            throw new NotSupportedException();
        }
    }
}
