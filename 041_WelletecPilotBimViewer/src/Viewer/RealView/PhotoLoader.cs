/*
 * Takes a photo's first file, reads it into memory once on a worker task and decodes it twice:
 * into a frozen thumbnail and for its EXIF GPS tags. Whatever succeeded goes to the callback,
 * which is queued once through the context dispatcher even after a failure.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using log4net;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.RealView
{
    /// <summary>
    /// Reads a photo's file off the context thread: a small thumbnail, and from its EXIF the GPS
    /// position, the heading and the 35 mm focal length (the vertical view angle of a 24 mm high
    /// frame). A photo without a GPS position has no metadata. The callback runs on the context
    /// thread.
    /// </summary>
    public class PhotoLoader : IPhotoLoader
    {
        private const int THUMBNAIL_WIDTH = 160;
        private readonly ILog _logger = LogManager.GetLogger(typeof(PhotoLoader));
        private readonly IFileProvider _fileProvider;
        private readonly IContextThreadDispatcher _dispatcher;

        public PhotoLoader(IFileProvider fileProvider, IContextThreadDispatcher dispatcher)
        {
            _fileProvider = fileProvider;
            _dispatcher = dispatcher;
        }

        public void LoadThumbnailAndMetadata(IDataObject dataObject, Action<BitmapImage, PhotoMetadata> onLoadedCallback)
        {
            // Resolved before Task.Run. A missing snapshot or an empty file list gives a null
            // file, and the callback then gets two nulls.
            var file = dataObject.ActualFileSnapshot?.Files.FirstOrDefault();
            Task.Run(() =>
            {
                BitmapImage thumbnail = null;
                PhotoMetadata metadata = null;
                try
                {
                    if (file != null)
                    {
                        var bytes = ReadAll(file);
                        thumbnail = LoadThumbnail(bytes);
                        metadata = LoadMetadata(bytes);
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                }

                _dispatcher.BeginInvoke(() => onLoadedCallback(thumbnail, metadata));
            });
        }

        private byte[] ReadAll(IFile file)
        {
            // Copied into a byte array so that the file stream is closed before decoding and the
            // same bytes can feed both decoders.
            using (var stream = _fileProvider.OpenRead(file))
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        private static BitmapImage LoadThumbnail(byte[] bytes)
        {
            var image = new BitmapImage();
            image.BeginInit();
            // OnLoad decodes during EndInit, so the image no longer needs the stream afterwards.
            // Freeze lets the image be used on the dispatcher thread, which did not create it.
            image.CacheOption = BitmapCacheOption.OnLoad;
            // Only the width is set, so the height is scaled to keep the aspect ratio.
            image.DecodePixelWidth = THUMBNAIL_WIDTH;
            image.StreamSource = new MemoryStream(bytes);
            image.EndInit();
            image.Freeze();
            return image;
        }

        private static PhotoMetadata LoadMetadata(byte[] bytes)
        {
            var decoder = BitmapDecoder.Create(new MemoryStream(bytes), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            // With no frame, or metadata that is not a BitmapMetadata, the result is null.
            if (!(decoder.Frames.FirstOrDefault()?.Metadata is BitmapMetadata exif))
                return null;

            var latitude = ReadDegrees(exif, "/app1/ifd/gps/{ushort=2}");
            var longitude = ReadDegrees(exif, "/app1/ifd/gps/{ushort=4}");
            // Both coordinates are required. Without either one there is no metadata, even if
            // other tags exist.
            if (!latitude.HasValue || !longitude.HasValue)
                return null;

            // The reference tags flip the sign, making a southern latitude or a western longitude
            // negative.
            if (exif.GetQuery("/app1/ifd/gps/{ushort=1}") as string == "S")
                latitude = -latitude;
            if (exif.GetQuery("/app1/ifd/gps/{ushort=3}") as string == "W")
                longitude = -longitude;

            // A missing altitude is 0. A reference byte of 1 makes the altitude negative.
            var altitude = ReadRational(exif.GetQuery("/app1/ifd/gps/{ushort=6}")) ?? 0;
            if (exif.GetQuery("/app1/ifd/gps/{ushort=5}") is byte altitudeRef && altitudeRef == 1)
                altitude = -altitude;

            // A missing tag gives 0 and then a view angle of 0. For a 24 mm focal length the angle
            // is 2 × atan(12 / 24) ≈ 0.927 radians, about 53°.
            var focalLength35 = Convert.ToDouble(exif.GetQuery("/app1/ifd/exif/{ushort=41989}") ?? 0);
            return new PhotoMetadata
            {
                Latitude = latitude.Value,
                Longitude = longitude.Value,
                Altitude = altitude,
                Yaw = ReadRational(exif.GetQuery("/app1/ifd/gps/{ushort=17}")) ?? 0,
                Pitch = 0,
                VerticalViewAngle = focalLength35 > 0 ? 2 * Math.Atan(12 / focalLength35) : 0
            };
        }

        /// <summary>
        /// Degrees, minutes and seconds, each an EXIF rational.
        /// </summary>
        private static double? ReadDegrees(BitmapMetadata exif, string query)
        {
            // A value that is not a ulong array, or one with fewer than three parts, gives null.
            // For 52, 30 and 36 the result is 52 + 30/60 + 36/3600 = 52.51 degrees.
            if (!(exif.GetQuery(query) is ulong[] parts) || parts.Length < 3)
                return null;
            return ReadRational(parts[0]) + ReadRational(parts[1]) / 60 + ReadRational(parts[2]) / 3600;
        }

        /// <summary>
        /// An EXIF rational as WPF gives it: the numerator in the low 32 bits, the denominator in
        /// the high ones.
        /// </summary>
        private static double? ReadRational(object value)
        {
            if (!(value is ulong rational))
                return null;
            // For example, a numerator of 5 over a denominator of 2 gives 2.5. A zero denominator
            // gives 0 instead of infinity or NaN.
            var denominator = (uint)(rational >> 32);
            return denominator == 0 ? 0 : (uint)rational / (double)denominator;
        }
    }
}
