/*
 * Rasterizes vector images with WPF. An SVG stream is drawn through SharpVectors into a fixed-size
 * BMP encoder, and WPF ImageSources are turned into PNG bytes or a System.Drawing.Bitmap. Each
 * method wraps the source in an Image control and arranges it to the target size without adding it
 * to a visual tree. It then renders it into a 96-dpi Pbgra32 RenderTargetBitmap.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SharpVectors.Converters;
using SharpVectors.Renderers.Wpf;

namespace Welletec.Pilot.BimViewer.Tools
{
    public static class SvgToBitmapHelpers
    {
        public static BitmapEncoder ConvertSvg(MemoryStream stream)
        {
            var settings = new WpfDrawingSettings
            {
                IncludeRuntime = true, // If you want to allow styles - you need sharpvectors assemblies.
                TextAsGeometry = false,
            };
            var reader = new FileSvgReader(settings, false);
            var drawing = reader.Read(stream);

            var image = new Image { Source = new DrawingImage(drawing) };

            var height = 128d;
            var width = 128d;
            var margin = 5;
            var dpi = 96;

            // The image sits in a 128×128 box offset by the 5-pixel margin inside a 138×138
            // bitmap, so a 5-pixel border stays transparent on each side.
            image.Arrange(new Rect(margin, margin, width, height));

            var rtb = new RenderTargetBitmap((int)width + (margin * 2), (int)height + (margin * 2), dpi, dpi, PixelFormats.Pbgra32);
            rtb.Render(image);

            // The encoder is returned unsaved, and the caller chooses where to write it.
            return new BmpBitmapEncoder { Frames = { BitmapFrame.Create( rtb ) } };
        }

        public static byte[] ImageSourceToBytes(ImageSource drawingSource, double scale = 1)
        {
            var image = new Image { Source = drawingSource};

            // With scale 2, a 64×32 source gives a 128×64 layout and bitmap. Fractional sizes are
            // truncated by the int casts below.
            var height = drawingSource.Height * scale;
            var width = drawingSource.Width * scale;

            image.Arrange(new Rect(0, 0, width, height));

            var rtb = new RenderTargetBitmap((int)width, (int)height, 96, 96, PixelFormats.Pbgra32);
            rtb.Render(image);

            var png = new PngBitmapEncoder();
            png.Frames.Add(BitmapFrame.Create(rtb));
            using (var stream = new MemoryStream())
            {
                png.Save(stream);
                return stream.ToArray();
            }
        }

        public static System.Drawing.Bitmap RtBitmapFromDrawingImage(DrawingImage drawingSource)
        {
            var image = new Image { Source = drawingSource };

            var height = drawingSource.Height;
            var width = drawingSource.Width;

            image.Arrange(new Rect(0, 0, width, height));

            var rtBitmap = new RenderTargetBitmap((int)width, (int)height, 96, 96, PixelFormats.Pbgra32);
            rtBitmap.Render(image);

            var png = new PngBitmapEncoder() { Frames = { BitmapFrame.Create(rtBitmap) } };
            // The stream stays open because System.Drawing.Bitmap keeps reading from its source
            // stream for the bitmap's lifetime.
            var stream = new MemoryStream();
            png.Save(stream);
            return new System.Drawing.Bitmap(stream);
        }
    }
}
