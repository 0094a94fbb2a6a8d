/*
 * Binding converter that turns a null date, or one equal to DateTime.MaxValue, into null so the
 * bound control shows no date. Any other value passes through unchanged, and ConvertBack is an
 * identity.
 */
using System;
using System.Globalization;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Tasks.Dialogs.WorkflowEditView.Stages
{
    class DateConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            // Any non-null value that is not a boxed DateTime makes this cast throw
            // InvalidCastException; a non-null DateTime? boxes as a plain DateTime and passes.
            var date = (DateTime)value;
            if (date == DateTime.MaxValue)
                return null;

            return value;
        }

        protected override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
