/*
 * Plain record of an image's pixel size, dpi, XPS image type and package URI, filled in piecemeal.
 */
using System.Windows.Xps.Packaging;

namespace Welletec.Pilot.XpsRender.Tools
{
    public class ImageInfo
    {
        public int Width;
        public int Height;
        public float HorizontalResolution;
        public float VerticalResolution;
        public XpsImageType XpsImageType;
        public string Uri;
    }
}
