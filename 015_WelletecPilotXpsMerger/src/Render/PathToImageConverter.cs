/*
 * Binding converter that turns an image file path into a BitmapImage loaded fully into memory. It
 * returns UnsetValue when the path is empty, missing or unreadable. It works one way only, since
 * converting back always gives UnsetValue.
 */
namespace Welletec.Pilot.XpsMerger.Render
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    [System.Windows.Data.ValueConversion(typeof(string), typeof(ImageSource))]
    public class PathToImageConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // A non-string value, or a target type other than ImageSource, returns false
                // rather than UnsetValue. A null value passes on and ends as UnsetValue below.
                if ((value.GetType() != typeof(string)) || (targetType != typeof(ImageSource)))
                {
                    return false;
                }
            }

            var path = value as string;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return DependencyProperty.UnsetValue;
            }

            var bitmapImage = new BitmapImage();
            try
            {
                using (var fileStream = File.OpenRead(path))
                {
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = fileStream;
                    // OnLoad makes EndInit read the whole stream. The image therefore stays usable
                    // after the using block closes the file, and the file is not kept locked.
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.EndInit();
                }
            }
            catch
            {
                return DependencyProperty.UnsetValue;
            }

            return bitmapImage;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
