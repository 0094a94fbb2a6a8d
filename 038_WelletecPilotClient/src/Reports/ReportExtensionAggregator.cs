/*
 * Acts as one report extension by merging every registered extension with the built-in report
 * extension passed to the constructor. Each public call rebuilds a priority-ordered list through
 * GetReportExtensionsByPriority. Queries that ask about support use the whole list: they either
 * combine the answers of all extensions or check whether any extension says yes. Calls that must
 * act pick the first extension in the list that can handle the input. The order therefore decides
 * which extension wins when several can open the same report or file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Reports;
using Welletec.Pilot.Client.Properties;

namespace Welletec.Pilot.Client.Reports
{
    public class ReportExtensionAggregator : IReportExtension2
    {
        private readonly IExtensionsService _extensionsService;
        private readonly IReportExtension2 _fastReportExtension;

        public ReportExtensionAggregator(IExtensionsService extensionsService, IReportExtension2 fastReportExtension)
        {
            _extensionsService = extensionsService;
            _fastReportExtension = fastReportExtension;
        }

        /// <summary>
        /// The aggregator ranks itself at zero; extensions are ranked by their own Priority, not by
        /// this value.
        /// </summary>
        public int Priority { get; } = 0;

        public string[] GetSupportedFileExtensions()
        {
            // OfType drops extensions that implement only IReportExtension, so their file
            // extensions are never listed. Results come in priority order, highest first.
            return GetReportExtensionsByPriority()
                .OfType<IReportExtension2>()
                .SelectMany(x => x.GetSupportedFileExtensions())
                .ToArray();
        }

        public bool CanOpenReportObject(IDataObject reportObject)
        {
            return GetReportExtensionsByPriority()
                .Any(x => x.CanOpenReportObject(reportObject));
        }

        public IReportContent2 GetReportPreview(IReportPreviewParameters previewParameters)
        {
            // Takes the highest-priority extension that accepts the report node. The
            // IReportExtension check comes first, so an extension implementing both interfaces is
            // called through the older two-argument overload.
            var resultExtension = GetReportExtensionsByPriority().FirstOrDefault(x => x.CanOpenReportObject(previewParameters.ReportNode));

            if (resultExtension is IReportExtension reportExtension)
            {
                return reportExtension.GetReportPreview(previewParameters.ReportNode, previewParameters.ReportVersionFileId);
            }
            if (resultExtension is IReportExtension2 reportExtension2)
            {
                return reportExtension2.GetReportPreview(previewParameters);
            }

            // Reached when no extension accepts the node, so callers always get content rather
            // than null.
            return new NoReportExtensionContent();
        }

        public string GetReportTemplateFilePath()
        {
            // Throws InvalidOperationException, through GetMaxPriorityReportExtension, when the
            // merged list is empty.
            return GetMaxPriorityReportExtension().GetReportTemplateFilePath();
        }

        public string RestoreReportSourceTypeNames(string filePath)
        {
            var reportTemplateExtension = GetReportExtensionsByPriority().FirstOrDefault(x => x.CanImportReportTemplateFromFile(filePath));
            // Returns null when no extension can import the file.
            return reportTemplateExtension?.RestoreReportSourceTypeNames(filePath);
        }

        public bool CanImportReportTemplateFromFile(string filePath)
        {
            return GetReportExtensionsByPriority().Any(x => x.CanImportReportTemplateFromFile(filePath));
        }

        public IEnumerable<string> GetSupportedFileOpenDialogFilters()
        {
            return GetReportExtensionsByPriority().SelectMany(x => x.GetSupportedFileOpenDialogFilters());
        }

        private IReportExtensionBase GetMaxPriorityReportExtension()
        {
            var maxPriorityReportExtension = GetReportExtensionsByPriority().FirstOrDefault();
            if (maxPriorityReportExtension == null)
            {
                throw new InvalidOperationException(Resources.NoReportExtension);
            }

            return maxPriorityReportExtension;
        }

        /// <summary>
        /// Returns a new list on every call, so each caller works on a snapshot. Union drops any
        /// extension equal to one already taken, and OrderByDescending is stable. On equal priority
        /// the IReportExtension services therefore come first, then the IReportExtension2 services,
        /// then the built-in one. For example, with priorities 5, 0 and 10 the order is 10, 5, 0.
        /// </summary>
        private IEnumerable<IReportExtensionBase> GetReportExtensionsByPriority()
        {
            var reportExtensions1 = _extensionsService.GetService<IReportExtension>()
                .Cast<IReportExtensionBase>();

            var reportExtensions2 = _extensionsService.GetService<IReportExtension2>()
                .Cast<IReportExtensionBase>();

            return reportExtensions1
                .Union(reportExtensions2)
                .Union(new[]{_fastReportExtension})
                .OrderByDescending(x => x.Priority)
                .ToList();
        }
    }
}
