/*
 * Checks a text-decoration button when the bound value equals the Kind set on this converter
 * instance. A value that is not a MarkupTextDecorationKind becomes null and gives false.
 * ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using Welletec.Pilot.DataClasses.Markups;

namespace Welletec.Pilot.XpsRender.Annotations.Sticker.Palette
{
    public class TextDecorationButtonIsCheckedConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Set per use in XAML; each button gets its own converter instance with the kind it stands
        /// for.
        /// </summary>
        public MarkupTextDecorationKind Kind { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var textDecorationOrDefault = value as MarkupTextDecorationKind?;
            var textDecoration = Kind;

            return textDecorationOrDefault == textDecoration
                ? true
                : false;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
