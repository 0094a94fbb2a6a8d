/*
 * A one-way converter that turns an AttributeUniquenessType into a boolean for binding. Converting
 * back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.MyAdmin
{
    public class AttributeUniquenessTypeToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value gives false, the same result as NotUnique.
            if (value == null)
            {
                return false;
            }
            // Any uniqueness type other than NotUnique gives true.
            return (AttributeUniquenessType)value != AttributeUniquenessType.NotUnique;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
