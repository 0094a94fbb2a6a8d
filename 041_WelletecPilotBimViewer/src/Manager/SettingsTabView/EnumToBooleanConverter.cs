/*
 * Binds an enum value to a boolean such as a radio button. Convert yields true when the value
 * equals the converter parameter. ConvertBack returns the parameter only for true; otherwise it
 * returns Binding.DoNothing, so unchecking leaves the source unchanged.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.BimViewer.Manager.SettingsTabView
{
    class EnumToBooleanConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value yields null rather than false.
            return value?.Equals(parameter);
        }

        protected override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && value.Equals(true) ? parameter : Binding.DoNothing;
        }
    }
}
