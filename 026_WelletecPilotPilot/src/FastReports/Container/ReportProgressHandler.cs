/*
 * Connects report progress calls to a ProgressViewModel. Each stage sets the message and either a
 * known total or indeterminate mode. Increments move the bar forward. The view closes either when
 * the caller calls CloseView or, with false, when the user cancels it.
 */
using System;
using Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.AgreementTask;
using Welletec.Pilot.ReportCommon;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Pilot.FastReports.Container
{
    class ReportProgressHandler : IReportProgressListener
    {
        ProgressViewModel _progress;
        public ReportProgressHandler(ProgressViewModel progress)
        {
            _progress = progress;
            progress.IsIndeterminate = true;
            _progress.Canceled += OnProgressCanceled;
        }

        public void BeginStage(string title, int? total = null)
        {
            _progress.SetInfoMessage(title);
            // The comparison on a nullable int is false for null, so null or negative totals
            // switch to indeterminate mode. For example, a total of 10 resets the bar to 10 steps.
            if (total >= 0)
            {
                _progress.ResetProgress(total.Value);
                _progress.IsIndeterminate = false;
            }
            else
            {
                _progress.IsIndeterminate = true;                
            }
        }

        /// <summary>
        /// Closes the view through the IProgressListener interface of the view model, passing the
        /// result on.
        /// </summary>
        public void CloseView(bool result)
        {
            ((Welletec.Pilot.Client.Dialogs.IProgressListener)_progress).CloseView(result);
        }

        public void AddProgress(int value)
        {
            _progress.IncrementProgress(value);
        }

        void OnProgressCanceled(object sender, EventArgs e)
        {
            ((Welletec.Pilot.Client.Dialogs.IProgressListener)_progress).CloseView(false);
        }       
    }
}
