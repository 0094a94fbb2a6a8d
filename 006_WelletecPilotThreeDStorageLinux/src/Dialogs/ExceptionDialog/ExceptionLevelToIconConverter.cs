/*
 * Maps an ExceptionLevel bound from markup to one of the shared error or warning icons. As a
 * MarkupExtension that returns itself, it can be used inline in a binding without being declared
 * as a resource.
 */
using Welletec.Pilot.Common;
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;
using Welletec.Pilot.ThemeLinux.Themes.SharedResources;

namespace Welletec.Pilot.ThreeDStorageLinux.Dialogs.ExceptionDialog
{
    public class ExceptionLevelToIconConverter : MarkupExtension, IValueConverter
    {
        public override IValueConverter ProvideValue(IServiceProvider serviceProvider) => this;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var exceptionLevel = (ExceptionLevel)value;
            // The relational pattern sends every level ordered at or below Error to the error icon
            // and Warning to the warning icon; any other level throws NotSupportedException, and a
            // value that is not an ExceptionLevel fails the cast.
            return exceptionLevel switch
            {
                <= ExceptionLevel.Error => Icons.Instance.ErrorIcon,
                ExceptionLevel.Warning => Icons.Instance.WarningIcon,
                _ => throw new NotSupportedException(),
            };
        }

        /// <summary>
        /// The conversion is one-way only, so any two-way binding that uses it throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
