/*
 * Multi-binding converter that checks a palette button when its color equals the selected color. A
 * value that is not a Color becomes null, so when neither value is a Color both are null and the
 * result is true. ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace Welletec.Pilot.XpsRender.Annotations.Sticker.Palette
{
    public class PaletteButtonIsCheckedConverter : MarkupExtension, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var selectedColor = values[0] as Color?;
            var buttonColor = values[1] as Color?;

            return selectedColor == buttonColor;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
