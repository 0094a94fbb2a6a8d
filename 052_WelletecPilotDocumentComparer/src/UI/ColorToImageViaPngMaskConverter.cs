using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.DocumentComparer.UI
{
    /// <summary>
    /// Paints a difference mask in the difference colour: the mask is a Gray8 PNG (white where the
    /// ink differs), the result a Bgra32 image of the colour, as opaque as the mask is bright.
    /// </summary>
    public class ColorToImageViaPngMaskConverter : IValueConverter
    {
        private readonly byte[] _maskPng;

        public ColorToImageViaPngMaskConverter(byte[] maskPng)
        {
            _maskPng = maskPng;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var color = value as ColorS;
            if (color == null || _maskPng == null || _maskPng.Length == 0)
                return null;

            BitmapSource mask;
            using (var stream = new MemoryStream(_maskPng))
            {
                var decoder = new PngBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                mask = decoder.Frames[0];
            }
            if (mask.Format != PixelFormats.Gray8)
                mask = new FormatConvertedBitmap(mask, PixelFormats.Gray8, null, 0);

            var width = mask.PixelWidth;
            var height = mask.PixelHeight;
            var gray = new byte[width * height];
            mask.CopyPixels(gray, width, 0);

            var pixels = new byte[width * height * 4];
            for (var i = 0; i < gray.Length; i++)
            {
                var alpha = (byte)(gray[i] * color.A / 255);
                // Bgra32 wants the colour premultiplied by nothing: the alpha channel carries the mask.
                pixels[i * 4] = color.B;
                pixels[i * 4 + 1] = color.G;
                pixels[i * 4 + 2] = color.R;
                pixels[i * 4 + 3] = alpha;
            }

            var image = BitmapSource.Create(width, height, mask.DpiX, mask.DpiY, PixelFormats.Bgra32, null, pixels, width * 4);
            image.Freeze();
            return image;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
