// Stand-in for SharpVectors' SVG to WPF drawing conversion (SharpVectors.Converters.FileSvgReader,
// SharpVectors.Renderers.Wpf.WpfDrawingSettings), which 041's SvgToBitmapHelpers calls. The SVG
// renderer is not here: a read gives an empty drawing. (SharpVectors.HttpUtility, which the client
// used for query strings, is System.Web.HttpUtility in .NET; the client calls that.)
using System.IO;
using System.Windows.Media;
using SharpVectors.Renderers.Wpf;

namespace SharpVectors.Renderers.Wpf
{
    public class WpfDrawingSettings
    {
        public bool IncludeRuntime { get; set; }

        public bool TextAsGeometry { get; set; }
    }
}

namespace SharpVectors.Converters
{
    public class FileSvgReader
    {
        public FileSvgReader(WpfDrawingSettings settings, bool isEmbedded)
        {
            DrawingSettings = settings;
        }

        public WpfDrawingSettings DrawingSettings { get; }

        public DrawingGroup Read(Stream svgStream)
        {
            return new DrawingGroup();
        }
    }
}
