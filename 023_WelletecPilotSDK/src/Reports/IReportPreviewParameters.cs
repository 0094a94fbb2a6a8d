/*
 * Groups a preview's report node, its optional file version id and extra arguments.
 */
using System;

namespace Welletec.Pilot.SDK.Reports
{
    public interface IReportPreviewParameters
    {
        IDataObject ReportNode { get; }
        Guid? ReportVersionFileId { get; }
        object[] Args { get; }
    }
}
