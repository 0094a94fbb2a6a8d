/*
 * Report base class that handles document-creation exceptions from its own printing system by
 * showing them to the user. A wrapped ReportException is shown with exception details, and a
 * wrapped ReportExpectedException as a plain error message. Any other exception is shown as the
 * outer exception. Every case is marked handled.
 */
namespace Welletec.Pilot.Pilot.Reports
{
    using System;
    using Client.Services;
    using DevExpress.XtraPrinting;
    using DevExpress.XtraReports.UI;

    public class PilotReport : XtraReport
    {
        public PilotReport()
        {
            PrintingSystem.CreateDocumentException += OnCreateDocumentException;
        }

        private void OnCreateDocumentException(object sender, ExceptionEventArgs args)
        {
            args.Handled = HandleException(args.Exception);
        }

        private bool HandleException(Exception exception)
        {
            if (exception.InnerException is ReportException)
            {
                ClientDialogsService.Instance.ShowException(exception.InnerException, Pilot.Properties.Resources.ReportCreationError);
                return true;
            }

            if (exception.InnerException is ReportExpectedException)
            {
                ClientDialogsService.Instance.ShowError(exception.InnerException.Message, Pilot.Properties.Resources.ReportCreationError);
                return true;
            }

            ClientDialogsService.Instance.ShowException(exception, Pilot.Properties.Resources.ReportCreationError);
            return true;
        }
    }
}
