using System.IO;
using System.IO.Packaging;
using System.Linq;

namespace Welletec.Pilot.XpsRender.Merger
{
    /// <summary>
    /// Page count of a fixed-layout file on disk, as the merger records a composed document's
    /// pages: every fixed-page part of the package counts, whichever fixed document holds it.
    /// </summary>
    public static class PaperSizeHelper
    {
        private const string FixedPageContentType = "application/vnd.ms-package.xps-fixedpage+xml";

        public static int GetPageCount(string filePath)
        {
            using (var package = Package.Open(filePath, FileMode.Open, FileAccess.Read))
            {
                return package.GetParts().Count(part => part.ContentType == FixedPageContentType);
            }
        }
    }
}
