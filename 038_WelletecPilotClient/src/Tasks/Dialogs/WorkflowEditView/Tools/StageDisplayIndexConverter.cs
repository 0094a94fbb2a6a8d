/*
 * Value converter that can be used directly as a XAML markup extension, because ProvideValue hands
 * back the instance itself. Only a boxed long is shifted, so 3L becomes 2L; a boxed int fails the
 * type test and yields null. Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Tools
{
    /// <summary>
    /// Выводит Index этапа, уменьшенный на единицу
    /// Если значение не long, возвращает null
    /// </summary>
    class StageDisplayIndexConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is long ? (long?)((long)value - 1) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
