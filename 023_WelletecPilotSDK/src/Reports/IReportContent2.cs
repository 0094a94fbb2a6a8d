using System;
using Welletec.Pilot.Client.Reports.ReportPreview.ReportContentView;

namespace Welletec.Pilot.SDK.Reports
{
    /// <summary>
    /// Content a report extension shows for a report: a preview or a designer. It may ask the host
    /// to show other content instead.
    /// </summary>
    public interface IReportContent2 : IDisposable
    {
        event EventHandler<NewReportContentEventArgs> OnNewReportContent;
        void BuildReportFor(object[] args);
        bool CanClose(Action bringIntoView, bool silently);
    }
}
