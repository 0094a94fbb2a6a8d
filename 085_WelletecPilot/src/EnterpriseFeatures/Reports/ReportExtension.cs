/*
 * Exported through MEF as the report extension that opens .repx report templates. Its constructor
 * registers two DevExpress extensions globally: the storage extension that loads and saves layouts
 * by object id, and the parameter extension under the PilotReportContext name. It also fills two
 * static fields that other classes read, such as PilotReport for its error dialogs. These fields
 * stay null until an instance has been constructed. Preview content gets a design service chosen
 * by client type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Welletec.Pilot.EnterpriseFeatures.Reports.Designer;
using Welletec.Pilot.Pilot.Reports;
using Welletec.Pilot.Pilot.Reports.Preview;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Reports;
using DevExpress.XtraReports.Extensions;

namespace Welletec.Pilot.EnterpriseFeatures.Reports
{
    [Export(typeof(IReportExtension))]
    public class ReportExtension : IReportExtension
    {
        private const string REPX_EXTENSION = ".repx";
        /// <summary>
        /// Static, and overwritten by each construction, so the services of the most recently
        /// constructed instance are the ones in use.
        /// </summary>
        public static IReportParameterProvider ReportParameterProvider;
        public static IPilotDialogService PilotDialogService;
        private readonly IClientInfo _clientInfo;
        private readonly IReportStorage _reportStorage;
        private readonly IObjectsRepository _repository;

        [ImportingConstructor]
        public ReportExtension(IReportStorage reportStorage, IReportParameterProvider reportParameterProvider, IObjectsRepository repository, IPilotDialogService pilotDialogService, IClientInfo clientInfo)
        {
            _reportStorage = reportStorage;
            _repository = repository;
            PilotDialogService = pilotDialogService;
            _clientInfo = clientInfo;
            ReportParameterProvider = reportParameterProvider;
            ReportStorageExtension.RegisterExtensionGlobal(new ReportDesignerStorageExtension(reportStorage));
            // The context name must match the one ReportDesignerStorageExtension associates each
            // saved report with.
            DevExpress.XtraReports.Extensions.ReportDesignExtension.RegisterExtension(new ReportParametersExtension(new ParametersRepositoryItemCreator(reportParameterProvider), reportParameterProvider, new ReportSerializer(reportParameterProvider)), "PilotReportContext");
        }

        public int Priority => 0;

        public bool CanOpenReportObject(IDataObject reportObject)
        {
            // True when at least one file of the actual snapshot has a .repx extension in any
            // letter case. A snapshot with no files gives false.
            return reportObject.ActualFileSnapshot.Files.Any(x => CanImportReportTemplateFromFile(x.Name));
        }

        public IReportContent GetReportPreview(IDataObject reportNode, Guid? reportVersionFileId)
        {
            var clientType = _clientInfo.GetClientType();
            IReportDesignService designService = new NotSupportedReportDesignService();
            // Other client types get NotSupportedReportDesignService, whose GetReportDesigner
            // throws.
            if (clientType == ClientType.Desktop || clientType == ClientType.Tablet)
            {
                designService = new ReportDesignService();
            }
            return new ReportPreviewViewModel(reportNode, _repository, reportVersionFileId, _reportStorage, designService, ReportParameterProvider);
        }

        public string SuggestReportFileName()
        {
	        return "report.repx";
        }

        public string GetReportTemplateFilePath()
        {
            var assemblyPath = Path.GetDirectoryName(typeof(ReportExtension).Assembly.Location);
            // The template is looked up in a ReportTemplates folder beside this assembly.
            return Path.Combine(assemblyPath, "ReportTemplates", "ReportTemplate.repx");
        }

        /// <summary>
        /// Reads only the layout serializer element: the text is cut just after the first closing
        /// tag, matched without regard to case, and parsed as XML. If the tag is missing, IndexOf
        /// gives -1 and the cut keeps only the first 29 characters. Any exception, including a
        /// missing file, yields null.
        /// </summary>
        public string RestoreReportSourceTypeNames(string filePath)
        {
            string[] sourceReportTypesNames = null;
            string attrValue = null;

            try
            {
                var text = File.ReadAllText(filePath);
                var serializerText = text.Substring(0, text.IndexOf("</XtraReportsLayoutSerializer>", System.StringComparison.InvariantCultureIgnoreCase) + "</XtraReportsLayoutSerializer>".Length);

                var element = XElement.Parse(serializerText);
                var attr = element.Attribute("SourceReportTypesNames");
                attrValue = attr?.Value;
                sourceReportTypesNames = GetSourceReportTypesNames(attrValue);
            }
            catch (System.Exception)
            {
            }

            // The raw attribute text is returned, not the split names, and only if splitting
            // yields at least one entry.
            return sourceReportTypesNames != null && sourceReportTypesNames.Any()
                ? attrValue
                : null;
        }

        public bool CanImportReportTemplateFromFile(string filePath)
        {
            return string.Equals(Path.GetExtension(filePath), REPX_EXTENSION, System.StringComparison.InvariantCultureIgnoreCase);
        }

        public IEnumerable<string> GetSupportedFileOpenDialogFilters()
        {
            yield return "DevExpress Report Template (*.repx)|*.repx";
        }

        public static string[] GetSourceReportTypesNames(string attrValue)
        {
            // Empty entries are removed before trimming. So "A; B;;" gives A and B, while " ; "
            // gives two empty strings. Null input gives null.
            return attrValue != null ? attrValue.Split(new[] { ";" }, System.StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToArray() : null;
        }
    }
}
