using System.IO;
using System.Windows.Media;
using SharpVectors.Converters;
using SharpVectors.Renderers.Wpf;

namespace Welletec.Pilot.BimViewer.Converters
{
    /// <summary>
    /// Turns a type's SVG icon, as the server stores it, into an image source for the viewer's lists.
    /// </summary>
    public static class ByteImageConverter
    {
        public static ImageSource Convert(byte[] svgIcon)
        {
            if (svgIcon == null || svgIcon.Length == 0)
                return null;

            using (var stream = new MemoryStream(svgIcon))
            {
                var reader = new FileSvgReader(new WpfDrawingSettings { IncludeRuntime = true, TextAsGeometry = false }, false);
                var drawing = reader.Read(stream);
                if (drawing == null)
                    return null;

                var image = new DrawingImage(drawing);
                image.Freeze();
                return image;
            }
        }
    }
}
