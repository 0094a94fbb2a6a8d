/*
 * Converter that shows a stage index one lower than its stored value, usable directly in XAML as a
 * markup extension.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Welletec.Pilot.Client.TasksNext.Dialogs.WorkflowDialogs.Tools
{
    internal class StageDisplayIndexConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed long converts: 5 becomes 4, while null or any other type, a boxed int
            // included, yields null.
            var nullableLong = value as long?;
            const long stageIndexDiff = 1;

            return nullableLong.HasValue ? (long?) (nullableLong.GetValueOrDefault() - stageIndexDiff) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
