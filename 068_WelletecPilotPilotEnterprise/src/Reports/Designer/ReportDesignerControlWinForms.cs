using System;
using System.Windows.Forms;
using DevExpress.XtraReports.UserDesigner;

namespace Welletec.Pilot.PilotEnterprise.Reports.Designer
{
    /// <summary>
    /// The Windows Forms control the report designer runs in. A report layout is opened and saved
    /// by its object id, the url the report storage extension takes.
    /// </summary>
    public class ReportDesignerControlWinForms : UserControl, IReportDesignerControl
    {
        private readonly XRDesignPanel _designPanel;

        public ReportDesignerControlWinForms()
        {
            _designPanel = new XRDesignPanel { Dock = DockStyle.Fill };
            Controls.Add(_designPanel);
        }

        public ReportState ReportState => _designPanel.ReportState;

        public void OpenReport(Guid reportObjectId)
        {
            _designPanel.OpenReport(reportObjectId.ToString());
        }

        public void Save()
        {
            _designPanel.SaveReport(_designPanel.FileName);
        }
    }
}
