using System;
using Welletec.Pilot.Client.Reports.ReportPreview.ReportContentView;

namespace Welletec.Pilot.SDK.Reports
{
    public interface IReportContent2 : IDisposable
    {
        event EventHandler<NewReportContentEventArgs> OnNewReportContent;
        void BuildReportFor(object[] args);
        bool CanClose(Action bringIntoView, bool silently);
    }
}
