/*
 * A WPF value converter that turns a file name into the icon associated with that file and caches
 * one ImageSource per extension, so each extension is extracted at most once per converter
 * instance. Convert looks the extension up in the cache. On a miss, ExtractIcon reads the
 * associated icon from the file, copies it into a 32x32 WPF bitmap and then frees the native
 * handle it created.
 */
using Welletec.Pilot.VisualElements.Tools;
namespace Welletec.Pilot.Client.Tools
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    using Welletec.Pilot.Theme.Tools;

    public class FileExtToIconConverter : BaseValueConverter
    {
        /// <summary>
        /// Keyed by Path.GetExtension with the default case-sensitive comparer, so ".TXT" and
        /// ".txt" get separate entries.
        /// </summary>
        private readonly Dictionary<string, ImageSource> _icons = new Dictionary<string, ImageSource>();

        [DllImport("user32", EntryPoint = "DestroyIcon")]
        public static extern int DestroyIcon(IntPtr hIcon);

        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var fileName = value as string;
            if (fileName == null) return null;

            var ext = Path.GetExtension(fileName);
            ImageSource icon;
            if (_icons.TryGetValue(ext, out icon))
            {
                return icon;
            }

            // A failed extraction returns null and that null is cached as well, so later names
            // with the same extension get no icon and are not retried.
            icon = ExtractIcon(fileName);
            _icons.Add(ext, icon);
            return icon;
        }

        private ImageSource ExtractIcon(string fileName)
        {
            try
            {
                var ic = System.Drawing.Icon.ExtractAssociatedIcon(fileName);
                // ExtractAssociatedIcon throws if the file does not exist; GetHicon creates a new
                // native handle, which DestroyIcon releases below.
                var hIcon = ic.ToBitmap().GetHicon();
                ImageSource iconSource;
                using (var icon = System.Drawing.Icon.FromHandle(hIcon))
                {

                    // The BitmapSource is built from a 32x32 region before the handle is
                    // destroyed.
                    iconSource = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, new System.Windows.Int32Rect(0, 0, 32, 32), BitmapSizeOptions.FromEmptyOptions());
                }
                DestroyIcon(hIcon);
                return iconSource;
            }
            catch (Exception)
            {
            }

            return null;
        }
    }
}
