/*
 * Embeds a WinForms report designer control in a WPF element through a WindowsFormsHost built in
 * the constructor. Setting Report opens that report's object id in the designer. Once Loaded
 * fires, the designer is published through ReportDesignerControl. The designer and host are
 * disposed only after IsClosed has been set and the element has also been unloaded, in either
 * order.
 */
using System.Windows;
using System.Windows.Forms.Integration;
using Welletec.Pilot.Theme.Tools;

namespace Welletec.Pilot.EnterpriseFeatures.Reports.Designer
{
    public partial class ReportDesignerHost
    {
        /// <summary>
        /// The change callback opens the new report in the designer. Setting the property back to
        /// null leaves the open report as it is.
        /// </summary>
        public static readonly DependencyProperty ReportProperty =
            DependencyProperty.Register(nameof(Report), typeof(ReportInfo), typeof(ReportDesignerHost),
                new PropertyMetadata(null, (o, e) => ((ReportDesignerHost)o).OnReportChanged((ReportInfo)e.NewValue)));

        /// <summary>
        /// This has no default value and stays null until OnLoaded assigns the embedded designer.
        /// </summary>
        public static readonly DependencyProperty ReportDesignerControlProperty =
            DependencyProperty.Register(nameof(ReportDesignerControl), typeof(IReportDesignerControl),
                typeof(ReportDesignerHost));

        /// <summary>
        /// The default is false, and any change runs OnClosed. The first change is therefore the
        /// switch to true, which marks the host as closed.
        /// </summary>
        public static readonly DependencyProperty IsClosedProperty =
            DependencyProperty.Register(nameof(IsClosed), typeof(bool), typeof(ReportDesignerHost),
                new PropertyMetadata(false, (o, e) => ((ReportDesignerHost)o).OnClosed()));

        private readonly ReportDesignerControlWinForms _designer;
        private readonly WindowsFormsHost _host;
        /// <summary>
        /// These two flags are kept apart so that disposal waits for both closing and unloading,
        /// whichever happens last.
        /// </summary>
        private bool _isClosed;
        private bool _isUnloaded;

        public bool IsClosed
        {
            get => (bool)GetValue(IsClosedProperty);
            set => SetValue(IsClosedProperty, value);
        }

        public IReportDesignerControl ReportDesignerControl
        {
            get => (IReportDesignerControl)GetValue(ReportDesignerControlProperty);
            set => SetValue(ReportDesignerControlProperty, value);
        }

        public ReportInfo Report
        {
            get => (ReportInfo)GetValue(ReportProperty);
            set => SetValue(ReportProperty, value);
        }

        public ReportDesignerHost()
        {
            InitializeComponent();
            _host = new WindowsFormsHost();
            _designer = new ReportDesignerControlWinForms();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            _host.Child = _designer;
            ReportDesignerHostLayoutRoot.Children.Add(_host);
        }

        /// <summary>
        /// Clearing _isUnloaded lets a host that is unloaded and then loaded again keep its
        /// designer. A later close will then wait for the next unload.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ReportDesignerControl = _designer;
            _isUnloaded = false;
        }

        private void OnClosed()
        {
            _isClosed = true;
            TryClose();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _isUnloaded = true;
            TryClose();
        }

        /// <summary>
        /// Example: if IsClosed becomes true while the host is still loaded, nothing is disposed.
        /// The Unloaded event that follows then disposes both the designer and the host. _isClosed
        /// is never reset.
        /// </summary>
        private void TryClose()
        {
            if (_isClosed && _isUnloaded)
            {
                _designer.Dispose();
                _host.DisposeWorkaround();
            }
        }

        private void OnReportChanged(ReportInfo reportInfo)
        {
            if (reportInfo != null)
                _designer.OpenReport(reportInfo.ReportObjectId);
        }
    }
}
