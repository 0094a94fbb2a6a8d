/*
 * Declares disposable report content that builds from an argument array, can announce replacement
 * content through an event, and decides whether it may close.
 */
using System;
using Welletec.Pilot.Client.Reports.ReportPreview.ReportContentView;

namespace Welletec.Pilot.Client.Reports.ReportPreview
{
    public interface IReportContent : IDisposable
    {
        event EventHandler<NewReportContentEventArgs> OnNewReportContent;
        void BuildReportFor(object[] args);
        bool CanClose(Action bringIntoView, bool silently);
    }
}
