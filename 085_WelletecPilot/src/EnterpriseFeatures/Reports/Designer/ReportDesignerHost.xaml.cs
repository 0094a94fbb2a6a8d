/*
 * Hosts a WinForms report designer inside a WPF control through a WindowsFormsHost created in the
 * constructor. Once the control is loaded, the designer is published through the
 * ReportDesignerControl property, and each non-null Report value opens that report's object id in
 * it. Disposal waits for two separate signals, in either order: the IsClosed value changing and
 * the Unloaded event.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using Welletec.Pilot.Theme.Tools;

namespace Welletec.Pilot.EnterpriseFeatures.Reports.Designer
{
    public partial class ReportDesignerHost : UserControl
    {
        /// <summary>
        /// The change callback fires only when the value is replaced, and forwards the new
        /// ReportInfo to OnReportChanged.
        /// </summary>
        public static readonly DependencyProperty ReportProperty =
            DependencyProperty.Register("Report", typeof(ReportInfo), typeof(ReportDesignerHost),
                new PropertyMetadata(null,
                    (o, e) => ((ReportDesignerHost)o).OnReportChanged((ReportInfo)e.NewValue)));

        public static readonly DependencyProperty ReportDesignerControlProperty =
            DependencyProperty.Register("ReportDesignerControl", typeof(IReportDesignerControl), typeof(ReportDesignerHost),
                new PropertyMetadata(null));

        /// <summary>
        /// The change callback marks the control as closed, but disposal still waits for Unloaded.
        /// </summary>
        public static readonly DependencyProperty IsClosedProperty =
            DependencyProperty.Register("IsClosed", typeof(bool), typeof(ReportDesignerHost),
                new PropertyMetadata(false,
                    (o, e) => ((ReportDesignerHost)o).OnClosed()));

        private readonly ReportDesignerControlWinForms _designer;
        private readonly WindowsFormsHost _host;
        private bool _isClosed;
        private bool _isUnloaded;

        public bool IsClosed
        {
            get
            {
                return (bool)GetValue(IsClosedProperty);
            }
            set
            {
                SetValue(IsClosedProperty, value);
            }
        }

        public IReportDesignerControl ReportDesignerControl
        {
            get
            {
                return (IReportDesignerControl)GetValue(ReportDesignerControlProperty);
            }
            set
            {
                SetValue(ReportDesignerControlProperty, value);
            }
        }

        public ReportInfo Report
        {
            get
            {
                return (ReportInfo)GetValue(ReportProperty);
            }
            set
            {
                SetValue(ReportProperty, value);
            }
        }

        public ReportDesignerHost()
        {
            InitializeComponent();

            _host = new WindowsFormsHost();
            _designer = new ReportDesignerControlWinForms();

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            // начало блока кода-магии
            _host.Child = _designer;
            // The host goes into the layout root at construction, so the designer already exists
            // before Loaded and before any Report value reaches OnReportChanged.
            ReportDesignerHostLayoutRoot.Children.Add(_host);
            // конец блока кода-магии
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Published only on Loaded, so consumers of ReportDesignerControl see the designer
            // once the control is in the visual tree.
            ReportDesignerControl = _designer;
            // Clearing the flag on a reload means an earlier Unloaded no longer counts toward
            // disposal.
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
        /// Disposes only when both flags are true. An unload on its own keeps the designer alive,
        /// so a later Loaded can reuse it.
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
            // A null report leaves whatever the designer has open untouched.
            if (reportInfo != null)
                _designer.OpenReport(reportInfo.ReportObjectId);
        }
    }
}
