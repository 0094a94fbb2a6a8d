namespace Welletec.Pilot.Pilot.Reports.Preview
{
    using System.Windows.Forms;

    using DevExpress.XtraReports.UI;

    using Microsoft.Practices.Prism.Commands;

    /// <summary>
    /// The Windows Forms control a report's preview runs in (ReportPreviewHost puts it in a
    /// WindowsFormsHost): it builds the opened report's document and offers the design command,
    /// when one is set, as a button.
    /// </summary>
    public class PreviewControlWinForms : UserControl, IReportPreview
    {
        private readonly Button _designButton;
        private DelegateCommand _designReportCommand;
        private XtraReport _report;

        public PreviewControlWinForms()
        {
            _designButton = new Button { Dock = DockStyle.Top, Text = "Design", Visible = false };
            _designButton.Click += (s, e) =>
            {
                if (_designReportCommand != null && _designReportCommand.CanExecute())
                    _designReportCommand.Execute();
            };
            Controls.Add(_designButton);
        }

        public void OpenReport(XtraReport report)
        {
            _report = report;
            _report.CreateDocument();
        }

        public void SetDesignReportCommand(DelegateCommand designReportCommand)
        {
            _designReportCommand = designReportCommand;
            _designButton.Visible = designReportCommand != null;
        }

        public void OnReportForParamsCreated()
        {
            _report?.CreateDocument();
        }
    }
}
