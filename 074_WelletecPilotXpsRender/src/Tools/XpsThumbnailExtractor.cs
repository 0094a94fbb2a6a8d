using System.IO;
using Welletec.Pilot.XpsRender.RenderToImage;
using Welletec.Pilot.XpsRender.TileRender;

namespace Welletec.Pilot.XpsRender.Tools
{
    /// <summary>
    /// Writes the first page of an XPS file as a PNG thumbnail, scaled down (never up) to fit the
    /// given bounds (zero leaves a side unbounded), through the renderer's SaveThumbnail.
    /// </summary>
    public static class XpsThumbnailExtractor
    {
        public static void ExtractThumbnail(string xpsFilePath, string thumbnailPath, int width, int height)
        {
            using (var xpsStream = File.OpenRead(xpsFilePath))
            {
                new ImageRenderer(DocumentKind.Xps).SaveThumbnail(xpsStream, thumbnailPath, width, height);
            }
        }
    }
}
