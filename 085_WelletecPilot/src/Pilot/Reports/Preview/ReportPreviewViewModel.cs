/*
 * Loads a stored report layout into a PilotReport, exposes it for preview and fills it with
 * parameter values taken from object IDs. The constructor checks its dependencies, may build a
 * design command that raises OnNewReportContent with a designer, and then loads the layout for the
 * given version. BuildReportFor replaces the parameters it added on its previous call, generates
 * the document and notifies the attached ReportPreview. Assigning Report disposes the old report
 * and moves the EndPrint subscription, which marks a report as saved once printing ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.Parameters;
using Microsoft.Practices.Prism.Commands;
using System.ComponentModel;
using System.IO;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Reports;
using Welletec.Pilot.Reports.DevExpress;
using Welletec.Pilot.Reports.DevExpress.Commands;
using Welletec.Pilot.Reports.DevExpress.Properties;

namespace Welletec.Pilot.Pilot.Reports.Preview
{
    /// <summary>
    /// Представление данных для просмотра отчета
    /// </summary>
    class ReportPreviewViewModel : PropertyChangedBase, IReportContent, IDisposable
    {
        private readonly IDataObject _reportNode;
        private readonly IObjectsRepository _repository;
        private readonly IReportStorage _reportStorage;
        private readonly IReportParameterProvider _reportParameterProvider;
        /// <summary>
        /// Holds only the parameters this class added, so the next BuildReportFor removes exactly
        /// these and leaves the layout's own parameters in place.
        /// </summary>
        private readonly List<Parameter> _addedParameters = new List<Parameter>();
        private XtraReport _report;
        private bool _isReportSaved;
        private bool _canClose;
        private bool _isClosed;

        /// <inheritdoc />
        public event EventHandler<NewReportContentEventArgs> OnNewReportContent;

        /// <summary>
        /// Инициализирует новый экземпляр класса
        /// </summary>
        /// <param name="reportNode">Отчет</param>
        /// <param name="repository">Репозиторий Pilot</param>
        /// <param name="reportFileVersionId">Код версии отчета</param>
        /// <param name="reportStorage">Хранилище отчетов</param>
        /// <param name="reportDesignService">Сервис дизайнера отчетов</param>
        /// <param name="reportParameterProvider">Поставщик параметров отчетов</param>
        public ReportPreviewViewModel(IDataObject reportNode, IObjectsRepository repository, Guid? reportFileVersionId, IReportStorage reportStorage, 
            IReportDesignService reportDesignService, IReportParameterProvider reportParameterProvider)
        {
            if (reportDesignService == null) throw new ArgumentNullException(nameof(reportDesignService));
            _reportNode = reportNode ?? throw new ArgumentNullException(nameof(reportNode));
            // The repository is not checked here, yet CanDesignReport dereferences it whenever the
            // design service is supported, so in that case it must be non-null.
            _repository = repository;
            _reportStorage = reportStorage ?? throw new ArgumentNullException(nameof(reportStorage));
            _reportParameterProvider = reportParameterProvider ?? throw new ArgumentNullException(nameof(reportParameterProvider));
            if (reportDesignService.IsSupported)
            {
                // The command exists only when the service is supported and is otherwise null; the
                // designer is requested from the service on each execution, not up front.
                DesignReportCommand = new DelegateCommand(() => OnNewReportContent?.Invoke(this, new NewReportContentEventArgs(reportDesignService.GetReportDesigner(reportNode))),
                                                     CanDesignReport(!reportFileVersionId.HasValue));
            }

            ReloadReport(reportFileVersionId);
        }

        private Func<bool> CanDesignReport(bool isActualVersionSelected)
        {
            // Access is read once, at construction, and the returned predicate reuses that
            // snapshot; a null version id means the current version is shown, the only case in
            // which designing is allowed, and it also needs the Edit flag.
            var access = _repository.GetCurrentAccess(_reportNode.Id, _repository.GetCurrentPerson().Id);
            return () => isActualVersionSelected && access.HasFlag(AccessLevel.Edit);
        }

        /// <summary>
        /// Ссылка на команду открытия дизайнера отчетов
        /// </summary>
        public DelegateCommand DesignReportCommand { get; }

        /// <summary>
        /// Средство просмотра отчета
        /// </summary>
        public IReportPreview ReportPreview { get; set; }

        /// <summary>
        /// Текущий отчет
        /// </summary>
        public XtraReport Report
        {
            get => _report;
            private set
            {
                if (_report != null)
                {
                    // The handler is detached before disposal, so the old printing system no
                    // longer calls back into this view model.
                    _report.PrintingSystem.EndPrint -= OnReportPrinted;
                    _report.Dispose();
                }

                _report = value;
                // Every newly assigned report starts as unsaved; only an EndPrint on that report
                // sets the flag again.
                _isReportSaved = false;
                if (_report != null) 
                    _report.PrintingSystem.EndPrint += OnReportPrinted;

                NotifyOfPropertyChange("Report");
            }
        }

        /// <summary>
        /// Проверяет, можно ли закрыть отчет
        /// </summary>
        /// <param name="bringIntoView">Действие, показывающее отчет пользователю</param>
        /// <param name="silently">Не запрашивать подтверждение у пользователя</param>
        /// <returns>True - закрыть его можно, False - закрыть нельзя</returns>
        public bool CanClose(Action bringIntoView, bool silently)
        {
            _canClose = true;
            if (_canClose || Report.Pages.Count == 0 || _isReportSaved) return true;
            if (silently) return false;

            bringIntoView?.Invoke();
            bool res = System.Windows.MessageBox.Show(string.Format(Resources.CloseReportPreviewConfirmation, _reportNode.DisplayName),
                                       Resources.CloseReportConfirmationCaption,
                                       System.Windows.MessageBoxButton.YesNo,
                                       System.Windows.MessageBoxImage.Exclamation) == System.Windows.MessageBoxResult.Yes;

            if (res) _canClose = true;
            return res;
        }

        /// <summary>
        /// ViewModel закрыта
        /// </summary>
        public bool IsClosed
        {
            get => _isClosed;
            set
            {
                _isClosed = value;
                NotifyOfPropertyChange("IsClosed");
            }
        }

        /// <SUMMARY>
        ///  Заполняет отчет данными
        /// </SUMMARY>
        public void BuildReportFor(params object[] args)
        {
            if (Report == null) return;
            // Arguments other than Guid are ignored, and with no Guid at all the method returns
            // early, leaving the parameters added last time in place.
            var idArgs = args.OfType<Guid>().ToList();
            if (!idArgs.Any()) return;

            foreach (var addedParameter in _addedParameters)
                Report.Parameters.Remove(addedParameter);
            _addedParameters.Clear();

            for (int i = 0; i < idArgs.Count; i++)
            {
                var objId = idArgs[i];
                // Unresolved IDs still use up their index, so names can skip numbers: for IDs a,
                // b, c where b fails and a is not reused, the added parameters are numbered 1 and
                // 3.
                if (!_reportParameterProvider.TryGetParameterValue(objId, out var value)) continue;
                // Only the first ID can reuse an existing parameter, and only when the report's
                // parameter at index 0 has a Type equal to the runtime type of the value; in that
                // case its value is overwritten and nothing is added.
                if (i == 0 && i < Report.Parameters.Count && Report.Parameters[i].Type == value.GetType()) //если 0-ой параметр с нужным типом значения уже существует
                {
                    Report.Parameters[i].Value = value;
                    continue;
                }

                var parameter = new Parameter { Name = $"{Resources.ReportParameter} {i + 1}", Value = value };
                Report.Parameters.Add(parameter);
                _addedParameters.Add(parameter);
            }

            // The document is regenerated after the parameters change, and only then is the
            // preview told that the new document exists.
            Report.CreateDocument();
            ReportPreview?.OnReportForParamsCreated();
        }

        private void OnReportPrinted(object sender, EventArgs e)
        {
            // Reaching the end of printing is what counts as the report being saved.
            _isReportSaved = true;
        }

        private void ReloadReport(Guid? reportFileVersionId)
        {
            IsClosed = false;
            var data = _reportStorage.GetData(_reportNode.Id, reportFileVersionId);
            var report = new PilotReport();
            // With empty data the blank PilotReport is still assigned, so Report is never null
            // once the constructor has run.
            if (data.Any())
            {
                using (var rs = new MemoryStream(data))
                {
                    report.LoadLayoutFromXml(rs, false);
                    // This runs on the loaded report while the stream is still open, before the
                    // report is assigned to Report.
                    PatchUsings.PatchAndLoadAssemblies(report);
                }
            }
            Report = report;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Disposal also sets IsClosed, which raises a change notification for IsClosed.
            Report?.Dispose();
            IsClosed = true;
        }
    }
}
