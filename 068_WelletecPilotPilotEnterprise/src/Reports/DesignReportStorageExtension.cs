/*
 * Connects the DevExpress report designer to report storage by treating each report URL as a Guid
 * key. IsValidUrl accepts exactly the URLs that GetData and SetData can parse, and both pass the
 * parsed Guid to the injected IReportStorage. Saving writes the report layout as XML into memory
 * and hands the bytes over through a callback instead of passing a byte array directly.
 */
using System;
using System.ComponentModel;
using System.IO;
using Welletec.Pilot.Client.Reports;
using IReportStorage = Welletec.Pilot.SDK.Reports.IReportStorage;
using DevExpress.XtraReports.Extensions;
using DevExpress.XtraReports.UI;

namespace Welletec.Pilot.PilotEnterprise.Reports
{
    public class DesignReportStorageExtension : ReportStorageExtension
    {
        private readonly IReportStorage _reportStorage;

        public DesignReportStorageExtension(IReportStorage reportStorage)
        {
            _reportStorage = reportStorage;
        }
        
        public override bool IsValidUrl(string url)
        {
            Guid id;
            // Any string that is not a Guid is rejected here, including null or an empty string.
            return Guid.TryParse(url, out id);
        }

        public override byte[] GetData(string url)
        {
            Guid id;
            if (!Guid.TryParse(url, out id))
                throw new FileNotFoundException(string.Format("Report url is not in valid format: {0}", url));

            return _reportStorage.GetData(id, null);
        }

        public override void SetData(XtraReport report, string url)
        {
            Guid id;
            if (!Guid.TryParse(url, out id))
                throw new FileNotFoundException(string.Format("Report url is not in valid format: {0}", url));

            using (var reportStream = new MemoryStream())
            {
                report.SaveLayoutToXml(reportStream);
                // The storage receives a function instead of bytes; that function returns the XML
                // layout saved into the stream on the line above.
                _reportStorage.SetData(id, _ => reportStream.ToArray());
            }
        }

        public override bool CanSetData(string url)
        {
            // Every URL is reported as writable, including ones IsValidUrl rejects; SetData throws
            // for those.
            return true;
        }

        public override bool GetStandardUrlsSupported(ITypeDescriptorContext context)
        {
            // The designer is offered no list of standard URLs to choose from.
            return false;
        }
    }
}
