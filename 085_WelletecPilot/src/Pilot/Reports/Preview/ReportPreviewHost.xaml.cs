/*
 * Hosts a WinForms DevExpress preview control inside a WPF UserControl and rebuilds it each time
 * the bound Report changes. Setting Report disposes the previous control, host and report, then
 * creates a new WindowsFormsHost, gives the control the current design command and opens the
 * report. On Loaded the control is published back through ReportPreview. Teardown waits until
 * IsClosed is true and the control has been unloaded, in either order.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using DevExpress.XtraReports.UI;
using Microsoft.Practices.Prism.Commands;
using Welletec.Pilot.Reports.DevExpress;
using Welletec.Pilot.Theme.Tools;

namespace Welletec.Pilot.Pilot.Reports.Preview
{
    /// <summary>
    /// Представляет средство просмотра отчетов
    /// </summary>
    public partial class ReportPreviewHost : UserControl
    {
        #region DependencyProperty
        /// <summary>
        /// Отчет для просмотра
        /// </summary>
        public static readonly DependencyProperty ReportProperty = DependencyProperty.Register("Report", typeof(XtraReport), typeof(ReportPreviewHost),
                                            new PropertyMetadata(null, (o, e) => ((ReportPreviewHost)o).OnReportChanged((XtraReport)e.NewValue)));

        /// <summary>
        /// Команда открытия дизайнера отчета
        /// </summary>
        public static readonly DependencyProperty DesignReportCommandProperty = DependencyProperty.Register("DesignReportCommand", typeof(DelegateCommand), typeof(ReportPreviewHost),
                        new PropertyMetadata(null, (o, e) => ((ReportPreviewHost)o).OnDesignReportCommandChanged((DelegateCommand)e.NewValue)));

        /// <summary>
        ///  ViewModel закрыта
        /// </summary>
        public static readonly DependencyProperty IsClosedProperty = DependencyProperty.Register("IsClosed", typeof(bool), typeof(ReportPreviewHost),
            new PropertyMetadata(false, (o, e) => ((ReportPreviewHost)o).OnClosedChanged((bool)e.NewValue)));

        /// <summary>
        /// Средство просмотра отчета
        /// </summary>
        public static readonly DependencyProperty ReportPreviewProperty = DependencyProperty.Register("ReportPreview", typeof(IReportPreview), typeof(ReportPreviewHost),
            new PropertyMetadata(null));

        #endregion

        /// <summary>
        /// The preview control, its WinForms host and the report are released together by
        /// DisposePreview, which also nulls them, so all three are null until the next non-null
        /// Report arrives.
        /// </summary>
        private PreviewControlWinForms _previewControl;
        private WindowsFormsHost _host;
        /// <summary>
        /// These two flags are set independently, and TryClose needs both; neither is ever reset to
        /// false here.
        /// </summary>
        private bool _isClosed;
        private bool _isUnloaded;
        private XtraReport _report;

        /// <summary>
        /// Средство просмотра отчета
        /// </summary>
        public IReportPreview ReportPreview
        {
            get => (IReportPreview)GetValue(ReportPreviewProperty);
            set => SetValue(ReportPreviewProperty, value);
        }

        /// <inheritdoc />
        public ReportPreviewHost()
        {
            InitializeComponent();
            Unloaded += OnUnloaded;
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // This runs on every Loaded event, and if Report has not been set yet, _previewControl
            // is still null, so ReportPreview becomes null.
            ReportPreview = _previewControl;
        }

        /// <summary>
        /// Отчет для просмотра
        /// </summary>
        public XtraReport Report
        {
            get => (XtraReport)GetValue(ReportProperty);
            set => SetValue(ReportProperty, value);
        }

        /// <summary>
        /// Команда открытия дизайнера отчета
        /// </summary>
        public DelegateCommand DesignReportCommand
        {
            get => (DelegateCommand)GetValue(DesignReportCommandProperty);
            set => SetValue(DesignReportCommandProperty, value);
        }

        /// <summary>
        /// ViewModel закрыта
        /// </summary>
        public bool IsClosed
        {
            get => (bool)GetValue(IsClosedProperty);
            set => SetValue(IsClosedProperty, value);
        }

        private void OnReportChanged(XtraReport report)
        {
            // Disposal comes first even when the new value is null, so setting Report to null
            // clears the preview and disposes the previous report.
            DisposePreview();
            if (report == null)
                return;
            _report = report;
            _host = new WindowsFormsHost();
            _previewControl = new PreviewControlWinForms();
            _host.Child = _previewControl;
            // The command is handed over before OpenReport, so the control already has it when the
            // report opens; later changes arrive through OnDesignReportCommandChanged.
            _previewControl.SetDesignReportCommand(DesignReportCommand);
            // The old, already disposed host is removed from the layout before the new one is
            // added, so only one host is ever a child.
            reportPreviewHostLayoutRoot.Children.Clear();
            reportPreviewHostLayoutRoot.Children.Add(_host);
            _previewControl.OpenReport(report);
        }

        private void OnDesignReportCommandChanged(DelegateCommand designReportCommand)
        {
            // If no report has been set, no control exists and the value is not forwarded;
            // OnReportChanged later reads the DesignReportCommand property directly.
            _previewControl?.SetDesignReportCommand(designReportCommand);
        }

        private void OnClosedChanged(bool newValue)
        {
            _isClosed = newValue;
            TryClose();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _isUnloaded = true;
            TryClose();
        }

        private void TryClose()
        {
            // Example: IsClosed turns true while the control is still loaded, and nothing happens;
            // the later Unloaded event then finds both flags set and disposes.
            if (_isClosed && _isUnloaded)
            {
                DisposePreview();
            }
        }

        private void DisposePreview()
        {
            _previewControl?.Dispose();
            _previewControl = null;
            _host?.DisposeWorkaround();
            _host = null;
            // The XtraReport that came in through Report is disposed here as well, so the object
            // the binding supplied cannot be used after a rebuild or close.
            _report?.Dispose();
            _report = null;
        }
    }
}
