using System;
using System.IO;
using System.Windows.Media;
using SharpVectors.Converters;
using SharpVectors.Renderers.Wpf;

namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// An SVG's bytes as a drawing, as ByteImageConverter reads them; false where the SVG does not
    /// convert.
    /// </summary>
    public static class SvgConverterHelper
    {
        public static bool TryConvert(byte[] svg, out DrawingGroup drawingGroup)
        {
            try
            {
                using (var stream = new MemoryStream(svg))
                {
                    var reader = new FileSvgReader(new WpfDrawingSettings { IncludeRuntime = true, TextAsGeometry = false }, false);
                    drawingGroup = reader.Read(stream);
                    return drawingGroup != null;
                }
            }
            catch (Exception)
            {
                drawingGroup = null;
                return false;
            }
        }
    }
}
