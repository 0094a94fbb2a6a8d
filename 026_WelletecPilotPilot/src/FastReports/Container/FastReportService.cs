/*
 * Runs a report-building action on a background task while a modal progress dialog blocks the
 * calling thread. The outcome of the dialog then becomes either a normal return or an exception.
 * ReportProgressHandler carries the action's progress into the dialog and closes it when the
 * action ends or throws.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.AgreementTask;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Pilot.Properties;
using Welletec.Pilot.Pilot.Reports;
using Welletec.Pilot.ReportCommon;
using Welletec.Pilot.VisualElements.Dialogs;

namespace Welletec.Pilot.Pilot.FastReports.Container
{
    class FastReportService : IReportService
    {
        IReportContainer _reportContainer;
        IClientDialogsService _dialogsService;

        public FastReportService(IReportContainer reportContainer, IClientDialogsService dialogsService)
        {
            _reportContainer = reportContainer;
            _dialogsService = dialogsService;
        }

        public IReportContainer ReportContainer
        {
            get { return _reportContainer; }
        }

        public void BuildReportData(string connectionId, Action<IReportContainer, IReportProgressListener, CancellationToken> action)
        {
            var progress = new ProgressViewModel(0, Resources.ReportProgressTitle) { CloseOnProgressEqualsTotal = false };
            var cancelToken = new CancellationTokenSource();
            var handler = new ReportProgressHandler(progress);
            // Closing the window cancels the token so the action can stop. This handler is set on
            // the shared FixedSizeDialogOptions, so each call replaces the previous one.
            DialogOptions.FixedSizeDialogOptions.OnWindowClosed = (o, e) => cancelToken.Cancel();
            // Written by the background task and read after ShowDialog returns, so a failure in
            // the action can be rethrown on the calling thread.
            Exception error = null;
            Task.Run(() =>
            {
                try
                {
                    action(_reportContainer, handler, cancelToken.Token);
                    handler.CloseView(true);
                }
                catch(Exception e)
                {
                    error = e;                    
                    handler.CloseView(false);
                }                
            });
            
            // ShowDialog blocks until the view closes. Any result other than true raises an
            // exception: the action's own exception if it threw, otherwise
            // ReportExpectedException, which is treated as a cancellation.
            if (_dialogsService.ShowDialog(progress, DialogOptions.FixedSizeDialogOptions) != true)
            {
                if (error != null)
                    throw error;
                 else throw new ReportExpectedException(Resources.ReportBuildingCancelled);
            }
        }
    }
}
