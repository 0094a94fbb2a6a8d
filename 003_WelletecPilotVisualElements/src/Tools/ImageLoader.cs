using System;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Welletec.Pilot.VisualElements.Tools
{
    public static class ImageLoader
    {
        /// <summary>
        /// Loads an icon resource of the named assembly (its path inside the assembly, e.g.
        /// "Images/icon.ico") and returns the image whose width is nearest to size.
        /// </summary>
        public static ImageSource LoadIcon(string assemblyName, string path, int size)
        {
            var uri = new Uri($"pack://application:,,,/{assemblyName};component/{path}", UriKind.Absolute);
            var decoder = BitmapDecoder.Create(uri, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            return decoder.Frames.OrderBy(frame => Math.Abs(frame.PixelWidth - size)).First();
        }
    }
}
