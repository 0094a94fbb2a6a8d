/*
 * Multi-binding converter that marks a sticker as disabled when it has an id and that id differs
 * from the selected one. No selection with an id present gives true; a missing id gives false. It
 * converts one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Welletec.Pilot.XpsRender.Annotations.Sticker
{
    public class IsStickerDisabledConverter : MarkupExtension, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a Guid becomes null here, so it counts as no selection or no id.
            var selectedIdOrDefault = values[0] as Guid?;
            var idOrDefault = values[1] as Guid?;

            return idOrDefault.HasValue && idOrDefault != selectedIdOrDefault;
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
