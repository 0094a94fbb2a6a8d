using System;
using System.IO;
using System.Linq;
using FastReport.Preview;
using Welletec.Pilot.Client.Reports.ReportPreview.ReportContentView;
using Welletec.Pilot.Pilot.Properties;
using Welletec.Pilot.Pilot.Reports;
using Welletec.Pilot.SDK.Reports;

namespace Welletec.Pilot.Pilot.FastReports.Preview
{
    /// <summary>
    /// A FastReport template of a report object shown in a pooled preview control. Each build loads
    /// the stored template again; the report context and the objects of the Guid arguments are
    /// handed to the report as its custom parameters.
    /// </summary>
    internal class FastReportContent : IReportContent2
    {
        private readonly IReportStorage _reportStorage;
        private readonly IReportPreviewParameters _previewParameters;
        private WpfPreviewControl _preview;

        public event EventHandler<NewReportContentEventArgs> OnNewReportContent;

        public FastReportContent(IReportStorage reportStorage, IReportPreviewParameters previewParameters)
        {
            _reportStorage = reportStorage;
            _previewParameters = previewParameters;
            BuildReportFor(previewParameters.Args ?? new object[0]);
        }

        public void BuildReportFor(object[] args)
        {
            var data = _reportStorage.GetData(_previewParameters.ReportNode.Id, _previewParameters.ReportVersionFileId);
            if (_preview == null)
                _preview = FastReportControlPool.RentPreview();
            else
                FastReportControlPool.ClearReport(_preview.Report);

            var report = new ParameterizableReport();
            using (var stream = new MemoryStream(data))
            {
                report.Load(stream);
            }

            var reportContext = ReportContextImplHolder.GetInstance();
            report.SetCustomParameter(ParameterConst.CONTEXT_NAME, reportContext);
            var reportArgs = args.OfType<Guid>().Select(x => reportContext.GetObject(x)).ToList();
            // Names are one-based, as the report parameters the DevExpress preview adds.
            for (var i = 0; i < reportArgs.Count; i++)
                report.SetCustomParameter($"{Resources.ReportParameter} {i + 1}", reportArgs[i]);

            _preview.Report = report;
            report.WpfPreview = _preview;
            if (report.Prepare())
                report.ShowPrepared();
        }

        /// <summary>
        /// A preview holds no changes, so it always closes.
        /// </summary>
        public bool CanClose(Action bringIntoView, bool silently)
        {
            return true;
        }

        public void Dispose()
        {
            if (_preview == null)
                return;
            FastReportControlPool.ReleasePreview(_preview);
            _preview = null;
        }
    }
}
