/*
 * Holds a report's display name and object id, both set once in the constructor; the designer view
 * model exposes an instance as CurrentReport.
 */
using System;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.PilotEnterprise.Reports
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
