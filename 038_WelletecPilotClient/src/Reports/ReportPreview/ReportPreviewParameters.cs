/*
 * Carries the inputs for a report preview: the report data object, an optional file version id,
 * and arguments that start as an empty array rather than null.
 */
using System;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Reports;

namespace Welletec.Pilot.Client.Reports.ReportPreview
{
    public class ReportPreviewParameters : IReportPreviewParameters
    {
        public ReportPreviewParameters()
        {
            Args = new object[0];
        }
        public IDataObject ReportNode { get; set; }
        public Guid? ReportVersionFileId { get; set; }
        public object[] Args { get; set; }
    }
}
