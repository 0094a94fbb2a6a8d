/*
 * Hosts a WinForms report preview control inside a WPF user control and manages its lifetime.
 * Setting the Report dependency property tears down any existing preview and builds a new
 * WindowsFormsHost whose fresh preview control opens the report. DesignReportCommand is forwarded
 * to the current control. The control, host and report are disposed on a report change, or once
 * the control has been both unloaded and marked closed through IsClosed, in either order. On load,
 * the current preview control is published through ReportPreview.
 */
namespace Welletec.Pilot.Pilot.Reports.Preview
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms.Integration;

    using Welletec.Pilot.Theme.Tools;

    using DevExpress.XtraReports.UI;

    using Microsoft.Practices.Prism.Commands;

    /// <summary>
    /// Interaction logic for ReportPreviewHost.xaml
    /// </summary>
    public partial class ReportPreviewHost : UserControl
    {
        /// <summary>
        /// The preview control and its WinForms host are created together in OnReportChanged and
        /// released together in DisposePreview; both are null while no report is shown.
        /// </summary>
        private PreviewControlWinForms _previewControl;
        private WindowsFormsHost _host;
        /// <summary>
        /// TryClose disposes the preview only when both _isClosed and _isUnloaded are set, so the
        /// order in which they arrive does not matter.
        /// </summary>
        private bool _isClosed;
        private bool _isUnloaded;
        /// <summary>
        /// This is the last report opened here; DisposePreview disposes it, so it stays in use only
        /// until the next report change or close.
        /// </summary>
        private XtraReport _report;

        public ReportPreviewHost()
        {
            this.InitializeComponent();
            this.Unloaded += this.OnUnloaded;
            this.Loaded += this.OnLoaded;
        }

        /// <summary>
        /// Publishes the preview control as the IReportPreview; if no report has been set yet, the
        /// control is null and so is ReportPreview.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.ReportPreview = _previewControl;
        }

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", MessageId = "System.Windows.UIElement.InvalidateVisual")]
        public XtraReport Report
        {
            get => (XtraReport)this.GetValue(ReportProperty);
            set => this.SetValue(ReportProperty, value);
        }

        public DelegateCommand DesignReportCommand
        {
            get => (DelegateCommand)this.GetValue(DesignReportCommandProperty);
            set => this.SetValue(DesignReportCommandProperty, value);
        }

        public bool IsClosed
        {
            get => (bool)this.GetValue(IsClosedProperty);
            set => this.SetValue(IsClosedProperty, value);
        }

        /// <summary>
        /// WPF calls this only when the Report value actually changes. The previous control, host
        /// and report are disposed first, and a null report leaves the preview empty. The command
        /// is applied before the report opens, and clearing the layout root keeps only the new host
        /// visible.
        /// </summary>
        private void OnReportChanged(XtraReport report)
        {
            this.DisposePreview();
            if (report == null)
                return;

            _report = report;

            _host = new WindowsFormsHost();
            _previewControl = new PreviewControlWinForms();
            _host.Child = _previewControl;
            _previewControl.SetDesignReportCommand(this.DesignReportCommand);
            reportPreviewHostLayoutRoot.Children.Clear();
            reportPreviewHostLayoutRoot.Children.Add(_host);
            _previewControl.OpenReport(report);
        }

        private void OnDesignReportCommandChanged(DelegateCommand designReportCommand)
        {
            // A command set before any report is open is applied when the preview is created.
            _previewControl?.SetDesignReportCommand(designReportCommand);
        }

        private void OnClosedChanged(bool newValue)
        {
            _isClosed = newValue;
            this.TryClose();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _isUnloaded = true;
            this.TryClose();
        }

        /// <summary>
        /// If IsClosed becomes true while the control is still loaded, nothing happens until
        /// Unloaded fires, and the reverse also holds.
        /// </summary>
        private void TryClose()
        {
            if (!_isClosed || !_isUnloaded)
                return;
            this.DisposePreview();
        }

        /// <summary>
        /// The null-conditional calls and null resets let this run when nothing is open or a second
        /// time.
        /// </summary>
        private void DisposePreview()
        {
            _previewControl?.Dispose();
            _previewControl = null;
            _host?.DisposeWorkaround();
            _host = null;
            _report?.Dispose();
            _report = null;
        }

        /// <summary>
        /// Each registration routes its change callback to the matching instance handler; IsClosed
        /// defaults to false.
        /// </summary>
        public static readonly DependencyProperty ReportProperty = DependencyProperty.Register(
            nameof(Report),
            typeof(XtraReport),
            typeof(ReportPreviewHost),
            new PropertyMetadata(null, (o, e) => ((ReportPreviewHost)o).OnReportChanged((XtraReport)e.NewValue)));

        public static readonly DependencyProperty DesignReportCommandProperty = DependencyProperty.Register(
            nameof(DesignReportCommand),
            typeof(DelegateCommand),
            typeof(ReportPreviewHost),
            new PropertyMetadata(null, (o, e) => ((ReportPreviewHost)o).OnDesignReportCommandChanged((DelegateCommand)e.NewValue)));

        public static readonly DependencyProperty IsClosedProperty = DependencyProperty.Register(
            nameof(IsClosed),
            typeof(bool),
            typeof(ReportPreviewHost),
            new PropertyMetadata(false, (o, e) => ((ReportPreviewHost)o).OnClosedChanged((bool)e.NewValue)));

        public static readonly DependencyProperty ReportPreviewProperty = DependencyProperty.Register(
            nameof(ReportPreview),
            typeof(IReportPreview),
            typeof(ReportPreviewHost),
            new PropertyMetadata(null));

        public IReportPreview ReportPreview
        {
            get => (IReportPreview)this.GetValue(ReportPreviewProperty);
            set => this.SetValue(ReportPreviewProperty, value);
        }
    }
}
