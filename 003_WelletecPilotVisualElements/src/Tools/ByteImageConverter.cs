/*
 * Turns icon bytes into a frozen ImageSource and chooses the decoder by content. Bytes whose first
 * non-whitespace byte is '<' are read as SVG into a DrawingImage; all others go to the WPF bitmap
 * decoder. Null or empty input gives null.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SharpVectors.Converters;
using SharpVectors.Renderers.Wpf;

namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// An icon's bytes (the SVG of a type, state or plug-in item, or a raster image) as an
    /// ImageSource; no bytes give no image.
    /// </summary>
    public class ByteImageConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value as byte[]);
        }

        public static ImageSource Convert(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
                return null;

            using (var stream = new MemoryStream(bytes))
            {
                if (IsSvg(bytes))
                {
                    var reader = new FileSvgReader(new WpfDrawingSettings { IncludeRuntime = true, TextAsGeometry = false }, false);
                    var image = new DrawingImage(reader.Read(stream));
                    image.Freeze();
                    return image;
                }

                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                // OnLoad reads the whole stream during EndInit, which lets the using block dispose
                // the stream right afterwards.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = stream;
                bitmap.EndInit();
                // Frozen images can be used from any thread and shared between controls.
                bitmap.Freeze();
                return bitmap;
            }
        }

        private static bool IsSvg(byte[] bytes)
        {
            // A matching three-byte prefix is skipped first, then spaces, tabs and line breaks.
            // Example: a line break, two spaces and then <svg gives true.
            var first = bytes.Take(3).SequenceEqual(new byte[] { 0xEF, 0xBB, 0xBF }) ? bytes.Skip(3) : bytes;
            return first.SkipWhile(b => b == ' ' || b == '\t' || b == '\r' || b == '\n').Take(1).Any(b => b == '<');
        }
    }
}
