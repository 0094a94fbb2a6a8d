/*
 * Converts a bound value to its runtime Type; a null value yields Binding.DoNothing so the binding
 * target keeps its current value, and converting back is unsupported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Welletec.Pilot.Client.Controls.ObjectCard.Attachments.Converters
{
    public  class DataTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.GetType() ?? Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
