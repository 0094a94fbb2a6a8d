/*
 * Hides an element in presentation mode: an XpsRenderType value for which IsPresentationMode holds
 * maps to Collapsed, and any other value, including null, maps to Visible.
 */
using System;
using System.Globalization;
using System.Windows;

namespace Welletec.Pilot.XpsRender.Converters
{
    internal class IsPresentationModeConverter : VisualElements.Tools.BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is XpsRenderType type
                   && type.IsPresentationMode()
                ? Visibility.Collapsed
                : Visibility.Visible;
        }
    }
}
