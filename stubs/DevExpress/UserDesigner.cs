// Stand-in for DevExpress.XtraReports.UserDesigner (XtraReports.v*.Extensions.dll): the state of a
// report open in the designer and the designer panel, which opens and saves a report's layout by url
// through the registered report storage extension. Nothing is drawn or edited here.
using System.IO;
using DevExpress.XtraReports.Extensions;
using DevExpress.XtraReports.UI;

namespace DevExpress.XtraReports.UserDesigner
{
    public enum ReportState
    {
        None,
        Changed,
        Saved
    }

    public class XRDesignPanel : System.Windows.Forms.Panel
    {
        public XtraReport Report { get; private set; }

        public string FileName { get; private set; }

        public ReportState ReportState { get; set; }

        /// <summary>Opens the layout the registered storage holds under the url (an empty report when it holds none).</summary>
        public void OpenReport(string url)
        {
            var report = new XtraReport();
            var storage = ReportStorageExtension.Global;
            if (storage != null && storage.IsValidUrl(url))
            {
                using (var stream = new MemoryStream(storage.GetData(url)))
                    report.LoadLayoutFromXml(stream, false);
            }
            Report = report;
            FileName = url;
            ReportState = ReportState.None;
        }

        /// <summary>Saves the open layout to the registered storage under the url.</summary>
        public void SaveReport(string url)
        {
            ReportStorageExtension.Global.SetData(Report, url);
            FileName = url;
            ReportState = ReportState.Saved;
        }
    }
}
