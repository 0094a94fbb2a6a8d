/*
 * Two XAML multi-value converters turn three progress sources into taskbar progress. Both can be
 * used directly as markup extensions and return themselves as the value. Each requires exactly
 * three bound values, and both are one-way.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Shell;

namespace Welletec.Pilot.Client
{
    public class ProgressStateConverter : MarkupExtension, IMultiValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length != 3)
            {
                throw new InvalidOperationException();
            }

            // Any value that is a true bool? makes the state Normal; nulls, false and values of
            // other types count as idle and give None.
            return values.OfType<bool?>().Any(x => x.GetValueOrDefault())
                ? TaskbarItemProgressState.Normal
                : TaskbarItemProgressState.None;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }


    public class ProgressValueConverter : MarkupExtension, IMultiValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length != 3)
            {
                throw new InvalidOperationException();
            }

            // Takes the smallest positive percentage and scales it to the 0–1 range. For example,
            // values 40, null and 75 give 40 and then 0.4. With no positive values, Min returns
            // null, which becomes 0 and then 0.0. Dividing by 100.0 avoids integer division.
            var nonNullable = values.OfType<int?>().Where(x => x > 0);
            var value = nonNullable.Min().GetValueOrDefault();
            return value / 100.0;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
