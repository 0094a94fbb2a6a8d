using System.IO.Packaging;
using System.Linq;
using System.Xml.Serialization;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsRender.BarcodeLabels
{
    public static class BarcodeLabelsPackageExtensions
    {
        /// <summary>
        /// True when the package's FixedDocInfo notes a barcode or text labels put on its pages;
        /// a package without it, or one that cannot be read, has none.
        /// </summary>
        public static bool HasBarcodeOrLabels(this Package package)
        {
            try
            {
                using (var stream = package.GetStreamInPackage(
                        "/FixedDocInfo.xml",
                        "/FixedDocInfo.xml",
                        "application/x-welletec.fixeddocinfo+xml",
                        false))
                {
                    if (stream == null)
                        return false;

                    var fixedDocInfo = new XmlSerializer(typeof(FixedDocInfo)).Deserialize(stream) as FixedDocInfo;
                    if (fixedDocInfo == null)
                        return false;

                    return fixedDocInfo.FixedDocContents.Any(f => f.Name.Equals("barcode") || f.Name.Equals("text_label"));
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
