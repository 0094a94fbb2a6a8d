/*
 * Carries the replacement content raised through the new-content event; the content is set once in
 * the constructor and is read-only from outside.
 */
using System;
using Welletec.Pilot.SDK.Reports;

namespace Welletec.Pilot.Client.Reports.ReportPreview.ReportContentView
{
    public class NewReportContentEventArgs : EventArgs
    {
        public NewReportContentEventArgs(IReportContent newContent)
        {
            NewContent = newContent;
        }
        public IReportContent NewContent { get; private set; }
    }
}
