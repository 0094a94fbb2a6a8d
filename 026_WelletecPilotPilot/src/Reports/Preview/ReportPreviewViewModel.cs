/*
 * Loads a report layout from storage for one report node and rebuilds the document when objects
 * are passed in. The constructor validates its dependencies, creates the design command only when
 * the design service supports it, and loads the layout through ReloadReport. BuildReportFor
 * resolves Guid arguments through the report context, places them into report parameters, builds
 * the document and then notifies the attached IReportPreview. The Report setter detaches the print
 * handler from the previous report and disposes it on replacement, and print completion marks the
 * current report as saved.
 */
namespace Welletec.Pilot.Pilot.Reports.Preview
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using Welletec.Pilot.Client.Reports;
    using IReportStorage = Welletec.Pilot.SDK.Reports.IReportStorage;
    using Welletec.Pilot.Client.Reports.ReportPreview;
    using Welletec.Pilot.Client.Reports.ReportPreview.ReportContentView;
    using Welletec.Pilot.ClientCore;
    using Welletec.Pilot.DataClasses;
    using Welletec.Pilot.Pilot.Properties;
    using Welletec.Pilot.VisualElements.Controls;
    using Welletec.Pilot.VisualElements.Tools;
    using DevExpress.XtraReports.Parameters;
    using DevExpress.XtraReports.UI;
    using Microsoft.Practices.Prism.Commands;

    internal class ReportPreviewViewModel : PropertyChangedBase, IReportContent, IDisposable
    {
        private readonly IObjectNodeViewModel _reportNode;
        private readonly IReportStorage _reportStorage;
        /// <summary>
        /// These parameters were added by BuildReportFor; they are kept here so that the next call
        /// can remove them before adding new ones.
        /// </summary>
        private readonly List<Parameter> _addedParameters = new List<Parameter>();
        private XtraReport _report;
        /// <summary>
        /// This flag becomes true when the printing system finishes printing, and the Report setter
        /// resets it for every new report.
        /// </summary>
        private bool _isReportSaved;
        private bool _canClose;
        private bool _isClosed;

        public event EventHandler<NewReportContentEventArgs> OnNewReportContent;

        public ReportPreviewViewModel(IObjectNodeViewModel reportNode, Guid? reportFileVersionId, IReportStorage reportStorage, IReportDesignService reportDesignService)
        {
            if (reportDesignService == null)
                throw new ArgumentNullException(nameof(reportDesignService));
            _reportNode = reportNode ?? throw new ArgumentNullException(nameof(reportNode));
            _reportStorage = reportStorage ?? throw new ArgumentNullException(nameof(reportStorage));

            // DesignReportCommand stays null when design is unsupported; when it runs, it raises
            // OnNewReportContent with designer content for the same node.
            if (reportDesignService.IsSupported)
                DesignReportCommand = new DelegateCommand(
                    () => this.OnNewReportContent?.Invoke(this, new NewReportContentEventArgs(reportDesignService.GetReportDesigner(reportNode))),
                    this.CanDesignReport(!reportFileVersionId.HasValue));
            this.ReloadReport(reportFileVersionId);
        }

        /// <summary>
        /// A null reportFileVersionId passes true here. The version flag is fixed at construction,
        /// while the Edit access flag is read again on every evaluation.
        /// </summary>
        private Func<bool> CanDesignReport(bool isActualVersionSelected)
        {
            return () => isActualVersionSelected && _reportNode.AccessLevel.HasFlag(AccessLevel.Edit);
        }

        public DelegateCommand DesignReportCommand { get; }

        public IReportPreview ReportPreview { get; set; }

        public XtraReport Report
        {
            get => _report;
            // The handler is detached before disposal so the old printing system no longer sets
            // _isReportSaved for the new report.
            private set
            {
                if (_report != null)
                {
                    _report.PrintingSystem.EndPrint -= OnReportPrinted;
                    _report.Dispose();
                }

                _report = value;
                _isReportSaved = false;
                if (_report != null)
                    _report.PrintingSystem.EndPrint += OnReportPrinted;

                this.NotifyOfPropertyChange(nameof(Report));
            }
        }

        public bool CanClose(Action bringIntoView, bool silently)
        {
            _canClose = true;
            if (_canClose || Report.Pages.Count == 0 || _isReportSaved)
                return true;

            if (silently)
                return false;

            bringIntoView?.Invoke();
            var result = MessageBox.Show(
                                     string.Format(Resources.CloseReportPreviewConfirmation, _reportNode.Title),
                                     Resources.CloseReportConfirmationCaption,
                                     MessageBoxButton.YesNo,
                                     MessageBoxImage.Exclamation) == MessageBoxResult.Yes;
            if (result)
                _canClose = true;
            return result;
        }

        public bool IsClosed
        {
            get => _isClosed;
            set
            {
                _isClosed = value;
                this.NotifyOfPropertyChange(nameof(IsClosed));
            }
        }

        /// <summary>
        /// For example, args [g1, "x", g2] keep only the two Guids. g1 goes into an existing first
        /// parameter of type RObject, and g2 becomes a new parameter whose name ends with " 2".
        /// </summary>
        public void BuildReportFor(object[] args)
        {
            if (Report == null)
                return;

            var reportContext = ReportContextImplHolder.GetInstance();
            var reportArgs = args
                                    .OfType<Guid>()
                                    .Select(x => reportContext.GetObject(x))
                                    .ToList();

            // When no Guid is present, the parameters and document stay untouched.
            if (!reportArgs.Any()) return;

            // Removing the earlier additions first keeps repeated calls from piling up parameters.
            foreach (var addedParameter in _addedParameters)
                Report.Parameters.Remove(addedParameter);
            _addedParameters.Clear();

            for (int i = 0; i < reportArgs.Count; i++)
            {
                // Only the first argument can fill an existing parameter. The Count check prevents
                // indexing an empty collection.
                if (i == 0 && i < Report.Parameters.Count && Report.Parameters[i].Type == typeof(RObject))
                {
                    Report.Parameters[i].Value = reportArgs[i];
                }
                else
                {
                    var parameter = new Parameter { Name = $"{Resources.ReportParameter} {i + 1}", Value = reportArgs[i] };
                    Report.Parameters.Add(parameter);
                    _addedParameters.Add(parameter);
                }

            }
            // The preview is notified only after the document has been created.
            Report.CreateDocument();
            this.ReportPreview?.OnReportForParamsCreated();
        }

        private void OnReportPrinted(object sender, EventArgs e)
        {
            _isReportSaved = true;
        }

        /// <summary>
        /// Empty storage data leaves a blank PilotReport. Otherwise the layout is read from XML and
        /// then patched, and assigning Report disposes the previous report.
        /// </summary>
        private void ReloadReport(Guid? reportFileVersionId)
        {
            this.IsClosed = false;
            var reportData = _reportStorage.GetData(_reportNode.Id, reportFileVersionId);
            var report = new PilotReport();
            if (reportData.Any())
            {
                using (var ms = new MemoryStream(reportData))
                {
                    report.LoadLayoutFromXml(ms, false);
                    PatchUsings.PatchAndLoadAssemblies(report);
                }
            }
            this.Report = report;
        }

        /// <summary>
        /// Setting IsClosed to true raises a change notification after the report is disposed.
        /// </summary>
        public void Dispose()
        {
            this.Report?.Dispose();
            this.IsClosed = true;
        }
    }
}
