/*
 * Lets the DevExpress report designer read and write report layouts in Pilot's report storage,
 * using a report object's Guid in string form as the url. On saving, the layout XML is written and
 * the object's source-types attribute is inserted into the layout's root element.
 * ReportExtension.RestoreReportSourceTypeNames later reads that attribute back.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using Welletec.Pilot.SDK.Reports;
using DevExpress.XtraReports.Extensions;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;

namespace Welletec.Pilot.EnterpriseFeatures.Reports.Designer
{
    public class ReportDesignerStorageExtension : ReportStorageExtension
    {
        private readonly IReportStorage _reportStorage;

        public ReportDesignerStorageExtension(IReportStorage reportStorage)
        {
            _reportStorage = reportStorage;
        }

        /// <summary>
        /// Only strings that parse as a Guid are accepted, so a file name such as report.repx is
        /// rejected.
        /// </summary>
        public override bool IsValidUrl(string url)
        {
            Guid objectId;
            return Guid.TryParse(url, out objectId);
        }

        public override byte[] GetData(string url)
        {
            Guid objectId;
            if (!Guid.TryParse(url, out objectId))
                throw new FileNotFoundException(string.Format("Report url is not in valid format: {0}", url));

            return _reportStorage.GetData(objectId, null);
        }

        public override void SetData(XtraReport report, string url)
        {
            Guid objectId;
            if (!Guid.TryParse(url, out objectId))
                throw new FileNotFoundException(string.Format("Report url is not in valid format: {0}", url));

            using (var ms = new MemoryStream())
            {
                // The report is associated with the context before its layout is saved, so the
                // saved layout carries the association. Both steps happen on every save.
                ReportDesignExtension.AssociateReportWithExtension(report, "PilotReportContext");

                report.SaveLayoutToXml(ms);

                var bytes = ms.ToArray();
                // The storage gets a callback that takes the data object, so the merge below runs
                // against that object's attributes.
                _reportStorage.SetData(objectId, o => MergeSourceTypesAttribute(bytes, o));
            }
        }

        /// <summary>
        /// Returns the input unchanged when the attribute is absent, is not a string or is empty.
        /// Otherwise the bytes are turned into text and back with Encoding.Default. With the value
        /// A;B, the opening tag becomes &lt;XtraReportsLayoutSerializer
        /// SourceReportTypesNames="A;B" followed by the rest of the original tag. Every occurrence
        /// of the tag prefix is rewritten.
        /// </summary>
        private byte[] MergeSourceTypesAttribute(byte[] reportBytes, Welletec.Pilot.SDK.IDataObject report)
        {
            object attrValue;
            if (!report.Attributes.TryGetValue("Report_source_types_names_76e09b65-9785-40cc-986e-b35cd6c3a4fe", out attrValue))
                return reportBytes;

            var value = attrValue as string;

            if (string.IsNullOrEmpty(value))
                return reportBytes;

            var text = Encoding.Default.GetString(reportBytes);
            text = text.Replace("<XtraReportsLayoutSerializer ", $@"<XtraReportsLayoutSerializer SourceReportTypesNames=""{value}"" ");

            return Encoding.Default.GetBytes(text);
        }

        /// <summary>
        /// Every url is reported as writable; a url that is not a Guid fails later in SetData with
        /// FileNotFoundException.
        /// </summary>
        public override bool CanSetData(string url)
        {
            return true;
        }

        public override bool GetStandardUrlsSupported(ITypeDescriptorContext context)
        {
            return false;
        }
    }
}
