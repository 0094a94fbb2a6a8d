/*
 * Maps a render type to Collapsed in create-or-edit or presentation modes and to Visible
 * otherwise.
 */
using System;
using System.Globalization;
using System.Windows;

namespace Welletec.Pilot.XpsRender.Converters
{
    internal class IsSimplifiedModeConverter : VisualElements.Tools.BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // A null or non-XpsRenderType value makes this cast throw, and the catch below
                // turns that into Visible.
                var xpsRenderType = (XpsRenderType)value;
                return xpsRenderType.IsCreateOrEdit() || xpsRenderType.IsPresentationMode()
                    ? Visibility.Collapsed
                    : Visibility.Visible;

            }
            catch
            {
                return Visibility.Visible;
            }
        }
    }
}
