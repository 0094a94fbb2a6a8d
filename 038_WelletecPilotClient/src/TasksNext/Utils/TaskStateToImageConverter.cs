/*
 * Value converter and markup extension that turns a State value into its image through the ToImage
 * extension. The static Convert gives code the same image without going through a binding. Any
 * other input, including null, throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using Welletec.Pilot.Client.Tasks.Utils;

namespace Welletec.Pilot.Client.TasksNext.Utils
{
    public class TaskStateToImageConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DataClasses.State))
            {
                throw new NotSupportedException();
            }

            return Convert((DataClasses.State)value);
        }

        public static ImageSource Convert(DataClasses.State state)
        {
            return state.ToImage();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
