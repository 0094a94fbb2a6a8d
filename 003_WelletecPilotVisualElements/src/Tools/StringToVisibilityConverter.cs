/*
 * Maps a string to Visible when it has text and Collapsed when it is null or empty; a value that
 * is not a string throws InvalidCastException at the cast.
 */
using System;
using System.Globalization;
using System.Windows;

namespace Welletec.Pilot.VisualElements.Tools
{
    public class StringToVisibilityConverter : BaseValueConverter
    {
        #region Overrides of BaseValueConverter

        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrEmpty((string) value) ? Visibility.Collapsed : Visibility.Visible;
        }

        #endregion
    }
}
