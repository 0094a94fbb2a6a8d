/*
 * Maps the designer's report URLs onto entries in IReportStorage, using the GUID string as the
 * key. Loading returns the stored bytes. Saving associates the report with an extension,
 * serializes its layout to XML and writes the result under the same GUID.
 */
using System;
using System.ComponentModel;
using System.IO;
using Welletec.Pilot.Client.Reports;
using IReportStorage = Welletec.Pilot.SDK.Reports.IReportStorage;
using DevExpress.XtraReports;
using DevExpress.XtraReports.Extensions;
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
        /// Any string Guid.TryParse accepts counts as valid, so both braced and plain GUID formats
        /// pass.
        /// </summary>
        public override bool IsValidUrl(string url)
        {
            Guid guid;
            return Guid.TryParse(url, out guid);
        }

        public override byte[] GetData(string url)
        {
            Guid guid;
            // A URL that does not parse as a GUID is reported as a missing file, not as an
            // argument error.
            if (!Guid.TryParse(url, out guid))
                throw new FileNotFoundException($"Report url is not in valid format: {url}");

            return _reportStorage.GetData(guid, null);
        }

        public override void SetData(XtraReport report, string url)
        {
            Guid guid;
            if (!Guid.TryParse(url, out guid))
                throw new FileNotFoundException($"Report url is not in valid format: {url}");

            using (var stream = new MemoryStream())
            {
                // The report is associated with the extension before its layout is serialized, so
                // the association is part of the saved bytes.
                ReportDesignExtension.AssociateReportWithExtension(report, "PilotReportContext");
                report.SaveLayoutToXml(stream);
                _reportStorage.SetData(guid, _ => stream.ToArray());
            }
        }

        /// <summary>
        /// Saving is offered for every URL. A malformed URL only fails later, when SetData throws.
        /// </summary>
        public override bool CanSetData(string url)
        {
            return true;
        }

        /// <summary>
        /// Returning false means the designer is offered no list of standard URLs to choose from.
        /// </summary>
        public override bool GetStandardUrlsSupported(ITypeDescriptorContext context)
        {
            return false;
        }
    }
}
