/*
 * Takes screenshots from a screenshot source and optionally saves them to a file. The encoder and
 * its quality setting are chosen once in the constructor from the output type, then reused by
 * every Capture call. Dispose releases the encoder parameters.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using Welletec.Pilot.BimUtils;

namespace Welletec.Pilot.BimViewer.Tools
{
    public class ScreenShotCapturer : IDisposable
    {
        /// <summary>
        /// Default capture size in pixels when the caller gives none.
        /// </summary>
        public const int DEFAULT_WIDTH = 1280;
        public const int DEFAULT_HEIGHT = 1024;
        private readonly IScreenShotSource _screenShotSource;
        private ImageCodecInfo _codecInfo;
        private EncoderParameters _encoderParameters;

        public ScreenShotCapturer(IScreenShotSource screenShotSource, ScreenShotOutputType outputType)
        {
            _screenShotSource = screenShotSource;
            // Any output type other than Jpeg or Png leaves the codec and encoder parameters null.
            switch (outputType)
            {
                case ScreenShotOutputType.Jpeg:
                {
                    InitJpegEncoding();
                }
                    break;
                case ScreenShotOutputType.Png:
                {
                    InitPngEncoding();
                }
                    break;
            }
        }

        private void InitPngEncoding()
        {
            var encoders = ImageCodecInfo.GetImageEncoders();
            // Picks the installed GDI+ encoder whose format id is PNG, or null if there is none.
            _codecInfo = encoders.FirstOrDefault(e => e.FormatID == ImageFormat.Png.Guid);
            _encoderParameters = new EncoderParameters(1)
            {
                Param =
                {
                    [0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L)
                }
            };
        }

        private void InitJpegEncoding()
        {
            var encoders = ImageCodecInfo.GetImageEncoders();
            _codecInfo = encoders.FirstOrDefault(e => e.FormatID == ImageFormat.Jpeg.Guid);
            // JPEG quality is 95 on the 0–100 scale.
            _encoderParameters = new EncoderParameters(1)
            {
                Param =
                {
                    [0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 95L)
                }
            };
        }

        /// <summary>
        /// Asks the source for a width × height image and saves it only when both the image and the
        /// file name are non-null. The returned bitmap belongs to the caller, who must dispose it.
        /// </summary>
        public Bitmap Capture(string fileName, ScreenshotOptions screenshotOptions, int width = DEFAULT_WIDTH, int height = DEFAULT_HEIGHT)
        {
            var screen = _screenShotSource.MakeScreenShot(width, height, false, screenshotOptions, null);

            if (screen != null && fileName != null)
                screen.Save(fileName, _codecInfo, _encoderParameters);

            return screen;
        }

        /// <summary>
        /// The bitmaps returned by Capture are not touched here.
        /// </summary>
        public void Dispose()
        {
            _encoderParameters?.Dispose();
        }
    }
}
