/*
 * Puts a bitmap on the system clipboard both as a standard image and as a PNG-encoded stream under
 * the "PNG" format name, so applications that read PNG get a copy that keeps the alpha channel. A
 * null image is ignored, and any failure is logged instead of thrown.
 */
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using log4net;

namespace Welletec.Pilot.XpsRender.Tools
{
    public static class ImageClipboard
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ImageClipboard));

        /// <see href="https://stackoverflow.com/questions/931719/clipboard-copy-paste-of-a-transparent-image-loses-transparency" />
        private const string PNG_FORMAT = "PNG";

        public static void Copy(BitmapSource image)
        {
            if (image == null)
            {
                return;
            }

            try
            {
                var dataObject = new DataObject();

                dataObject.SetImage(image);
                dataObject.SetData(PNG_FORMAT, ToPng(image), true);
                // The true argument asks the clipboard to keep the data after this application
                // exits.
                Clipboard.SetDataObject(dataObject, true);
            }
            catch (System.Exception ex)
            {
                _logger.Error("Failed to copy image to clipboard", ex);
            }
        }

        private static MemoryStream ToPng(BitmapSource image)
        {
            var stream = new MemoryStream();
            var encoder = new PngBitmapEncoder();

            encoder.Frames.Add(BitmapFrame.Create(image));
            encoder.Save(stream);
            // The encoded stream is rewound so the clipboard reads it from the start.
            stream.Position = 0;
            return stream;
        }
    }

}
