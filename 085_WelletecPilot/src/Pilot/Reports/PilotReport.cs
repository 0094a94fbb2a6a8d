/*
 * A report base class that turns document-creation exceptions into error dialogs shown through
 * ReportExtension.PilotDialogService. That static field must therefore be set before a report
 * fails.
 */
using System;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using Welletec.Pilot.EnterpriseFeatures.Reports;
using Welletec.Pilot.Reports.DevExpress.Properties;

namespace Welletec.Pilot.Pilot.Reports
{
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

		/// <returns>whether the exception is handled</returns>
		private bool HandleException(Exception exception)
		{
			// Checks the inner exception: a ReportException gets the full exception dialog, a
			// ReportExpectedException shows only its message, and anything else shows the whole
			// outer exception. Every case returns true.
			if (exception.InnerException is ReportException)
			{
				ReportExtension.PilotDialogService.ShowException(exception.InnerException, Resources.ReportCreationError);
				return true;
			}

			if (exception.InnerException is ReportExpectedException)
			{
				ReportExtension.PilotDialogService.ShowError(exception.InnerException.Message, Resources.ReportCreationError);

				return true;
			}

			ReportExtension.PilotDialogService.ShowException(exception, Resources.ReportCreationError);
			return true;
		}
	}
}
