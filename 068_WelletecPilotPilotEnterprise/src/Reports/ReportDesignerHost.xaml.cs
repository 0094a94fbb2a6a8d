/*
 * Embeds a Windows Forms report designer in a WPF control through a WindowsFormsHost. The
 * constructor creates one designer that stays with the control for its whole lifetime. Setting the
 * Report dependency property opens that report's object id in the designer. The designer is
 * exposed through ReportDesignerControl only after the control's Loaded event, so bindings see
 * null until then.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using Welletec.Pilot.PilotEnterprise.Reports.Designer;

namespace Welletec.Pilot.PilotEnterprise.Reports
{
    public partial class ReportDesignerHost
    {
        private readonly ReportDesignerControlWinForms _designer;

        /// <summary>
        /// The change callback passes each new value to OnReportChanged. WPF raises no callback
        /// when the same value is assigned again, so the report is not reopened in that case.
        /// </summary>
        public static readonly DependencyProperty ReportProperty = DependencyProperty.Register(
            "Report", typeof(ReportInfo), typeof(ReportDesignerHost), new PropertyMetadata(null,
                (o, e) => ((ReportDesignerHost)o).OnReportChanged((ReportInfo)e.NewValue)));

        public ReportInfo Report
        {
            get { return (ReportInfo)GetValue(ReportProperty); }
            set { SetValue(ReportProperty, value); }
        }

        /// <summary>
        /// This property has no change callback; the class itself sets it from OnLoaded.
        /// </summary>
        public static readonly DependencyProperty ReportDesignerControlProperty = DependencyProperty.Register(
            "ReportDesignerControl", typeof(IReportDesignerControl), typeof(ReportDesignerHost), new PropertyMetadata(null));

        public IReportDesignerControl ReportDesignerControl
        {
            get { return (IReportDesignerControl)GetValue(ReportDesignerControlProperty); }
            set { SetValue(ReportDesignerControlProperty, value); }
        }

        public ReportDesignerHost()
        {
            InitializeComponent();

            var host = new WindowsFormsHost();
            _designer = new ReportDesignerControlWinForms();
            Loaded += OnLoaded;

            // The host only becomes visible once it is added to the layout root defined in the
            // XAML part of this class.
            host.Child = _designer;
            ReportDesignerHostLayoutRoot.Children.Add(host);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ReportDesignerControl = _designer;
        }

        private void OnReportChanged(ReportInfo reportInfo)
        {
            // Setting Report to null does not clear the designer, so the report opened before
            // stays shown.
            if (reportInfo != null)
            {
                _designer.OpenReport(reportInfo.ReportObjectId);
            }
        }
    }

}
