using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;

namespace Welletec.Pilot.XpsRender.Tools
{
    /// <summary>
    /// Prepares image files for XpsExporter: XPS pages take JPEG and PNG images as they are,
    /// other images (and each frame of a multi-frame one) are turned into PNG files first.
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>
        /// A new empty folder under the temp path whose name starts with the prefix.
        /// </summary>
        public static string CreateTempDir(string prefix)
        {
            var path = Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Pixel size, resolution (96 dpi when the file gives none) and XPS image type of the
        /// image's first frame.
        /// </summary>
        public static ImageInfo GetImageInfo(string imageFilename)
        {
            using (var stream = File.OpenRead(imageFilename))
            {
                var decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                var frame = decoder.Frames[0];
                return new ImageInfo
                {
                    Width = frame.PixelWidth,
                    Height = frame.PixelHeight,
                    HorizontalResolution = frame.DpiX > 0 ? (float)frame.DpiX : 96f,
                    VerticalResolution = frame.DpiY > 0 ? (float)frame.DpiY : 96f,
                    XpsImageType = decoder is JpegBitmapDecoder ? XpsImageType.JpegImageType : decoder is TiffBitmapDecoder ? XpsImageType.TiffImageType : XpsImageType.PngImageType
                };
            }
        }

        /// <summary>
        /// The file itself when it is a single JPEG or PNG image; else one PNG file a frame,
        /// written to the folder given, in frame order.
        /// </summary>
        public static IEnumerable<string> ConvertImageToFormatGoodForXps(string path, string tempDirName)
        {
            BitmapDecoder decoder;
            using (var stream = File.OpenRead(path))
                decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);

            if ((decoder is JpegBitmapDecoder || decoder is PngBitmapDecoder) && decoder.Frames.Count == 1)
                return new[] { path };

            var result = new List<string>();
            for (var i = 0; i < decoder.Frames.Count; i++)
            {
                var target = Path.Combine(tempDirName, $"{Path.GetFileNameWithoutExtension(path)}_{i}.png");
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(decoder.Frames[i]));
                using (var output = File.Create(target))
                    encoder.Save(output);
                result.Add(target);
            }
            return result;
        }
    }
}
