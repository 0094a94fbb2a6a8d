/*
 * Multi-value WPF converter that yields true when the end index exceeds the executor index by
 * exactly two; for example, 3 and 5 give true. A non-int or null in either slot gives false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Tools
{
    class ExecutorIndexToMarginConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var intValue = values[0] as int?; // ExecutorIndex
            var endIndexValue = values[1] as int?; // EndIndex всех потоков
            return intValue.HasValue && endIndexValue.HasValue && endIndexValue.Value - intValue.Value == 2;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
