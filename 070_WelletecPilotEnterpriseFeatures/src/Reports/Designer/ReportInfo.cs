/*
 * Holds a report's display name and object id. Both are set only by the constructor and cannot
 * change afterwards.
 */
using System;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.EnterpriseFeatures.Reports.Designer
{
    public class ReportInfo : PropertyChangedBase
    {
        public string ReportName { get; private set; }
        public Guid ReportObjectId { get; private set; }

        public ReportInfo(string reportName, Guid reportObjectId)
        {
            ReportName = reportName;
            ReportObjectId = reportObjectId;
        }
    }
}
