using System;
using System.Globalization;
using System.Windows.Data;

namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// The conversions the derived converters override, for a single binding and for a
    /// MultiBinding; a direction a converter does not override is not supported.
    /// </summary>
    public abstract partial class BaseValueConverter : IMultiValueConverter
    {
        protected virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        protected virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public virtual object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public virtual object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
