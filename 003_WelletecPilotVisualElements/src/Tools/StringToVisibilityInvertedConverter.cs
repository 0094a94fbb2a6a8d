/*
 * The inverse of StringToVisibilityConverter: a null or empty string gives Visible and text gives
 * Collapsed; a value that is not a string throws at the cast.
 */
using System;
using System.Globalization;
using System.Windows;

namespace Welletec.Pilot.VisualElements.Tools
{
    public class StringToVisibilityInvertedConverter : BaseValueConverter
    {
        #region Overrides of BaseValueConverter

        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrEmpty((string) value) ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion
    }
}
