/*
 * Binding converter that turns a URI string into a BitmapImage fully decoded at EndInit through
 * OnLoad caching, so the source is not kept open once the image is built.
 */
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.Theme.Tools;
using System.Globalization;
using System.Windows.Media.Imaging;

namespace Welletec.Pilot.Client.Themes.Converters
{
    internal class ImageCacheConverter : BaseValueConverter
    {
        protected override object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a string holding an absolute URI; other types fail the cast, and
            // null or relative strings make the Uri constructor throw.
            var uri = (string) value;
            var imageSource = new BitmapImage();
            imageSource.BeginInit();
            imageSource.CacheOption = BitmapCacheOption.OnLoad;
            imageSource.UriSource = new System.Uri(uri);
            imageSource.EndInit();
            return imageSource;
        }
    }
}
