using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.Pilot.FastReports.Preview;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Reports;

namespace Welletec.Pilot.Pilot.FastReports
{
    /// <summary>
    /// Opens report objects whose files are FastReport templates (.frx) and shows them in a
    /// FastReport preview.
    /// </summary>
    internal class FastReportExtension : IReportExtension2
    {
        private const string FRX_EXTENSION = ".frx";
        private readonly IReportStorage _reportStorage;

        public FastReportExtension(IReportStorage reportStorage)
        {
            _reportStorage = reportStorage;
        }

        public int Priority => 0;

        public string[] GetSupportedFileExtensions()
        {
            return new[] { FRX_EXTENSION };
        }

        public bool CanOpenReportObject(IDataObject reportObject)
        {
            // Any template file in the current snapshot makes the object a FastReport report.
            return reportObject.ActualFileSnapshot.Files.Any(x => CanImportReportTemplateFromFile(x.Name));
        }

        public IReportContent2 GetReportPreview(IReportPreviewParameters previewParameters)
        {
            return new FastReportContent(_reportStorage, previewParameters);
        }

        public string GetReportTemplateFilePath()
        {
            var assemblyPath = Path.GetDirectoryName(typeof(FastReportExtension).Assembly.Location);
            return Path.Combine(assemblyPath, "ReportTemplates", "ReportTemplate" + FRX_EXTENSION);
        }

        /// <summary>
        /// A FastReport template names no source report types, so there is nothing to restore.
        /// </summary>
        public string RestoreReportSourceTypeNames(string filePath)
        {
            return null;
        }

        public bool CanImportReportTemplateFromFile(string filePath)
        {
            return string.Equals(Path.GetExtension(filePath), FRX_EXTENSION, StringComparison.InvariantCultureIgnoreCase);
        }

        public IEnumerable<string> GetSupportedFileOpenDialogFilters()
        {
            yield return "FastReport Report Template (*.frx)|*.frx";
        }
    }
}
