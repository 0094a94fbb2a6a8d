/*
 * Empty report content that the report aggregator returns when no extension can open a report; it
 * builds nothing, never raises its event, and never blocks closing.
 */
using System;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Reports;
using Welletec.Pilot.Client.Reports.ReportPreview.ReportContentView;

namespace Welletec.Pilot.Client.Reports
{
    public class NoReportExtensionContent : IReportContent, IReportContent2
    {
        public event EventHandler<NewReportContentEventArgs> OnNewReportContent;

        public void Dispose()
        {
        }

        public void BuildReportFor(object[] args)
        {
        }

        /// <summary>
        /// Returns true without calling bringIntoView, whatever silently is.
        /// </summary>
        public bool CanClose(Action bringIntoView, bool silently)
        {
            return true;
        }
    }
}
