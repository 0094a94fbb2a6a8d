/*
 * Multi-value converter that shows a separator only when both lists around it have content. The
 * first bound value must be the Common kind, and the second must be Personal or Custom.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup; 

namespace Welletec.Pilot.Client.TasksNext.TaskFilters
{
    public class PersonalFiltersSeparatorVisibilityConverter : MarkupExtension, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The as-casts give null for an unset binding or a value of another type. Null matches
            // no kind, so the separator collapses.
            var commonValue = values[0] as FilterItemKind?;
            var personalValue = values[1] as FilterItemKind?;

            bool hasCommonValue = commonValue == FilterItemKind.Common;
            bool hasPersonalValue =
                personalValue == FilterItemKind.Personal || personalValue == FilterItemKind.Custom;

            return hasCommonValue && hasPersonalValue ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returning the instance itself lets markup use the converter inline, without declaring a
        /// resource.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
