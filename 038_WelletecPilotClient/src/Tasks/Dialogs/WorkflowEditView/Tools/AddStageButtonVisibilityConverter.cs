/*
 * Multi-value converter that returns true only when both bound values are ints and are equal; the
 * first is read as a temporary last position and the second as the last position. Converting back
 * throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Tools
{
    class AddStageButtonVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The as int? casts turn a null or non-int value into null, which gives false instead
            // of throwing.
            var tempLastPosition = values[0] as int?;
            var lastPosition = values[1] as int?;

            return lastPosition.HasValue && tempLastPosition.HasValue && lastPosition.Value == tempLastPosition.Value;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
