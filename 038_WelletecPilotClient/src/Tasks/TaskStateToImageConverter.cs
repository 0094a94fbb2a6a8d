/*
 * Turns a task State into its image for WPF bindings and can be used inline from XAML as a markup
 * extension. The static Convert gives code the same image without a binding.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using Welletec.Pilot.Client.Tasks.Utils;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Tasks
{
    public class TaskStateToImageConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a State, including null, throws NotSupportedException rather
            // than yielding a fallback image.
            if (!(value is State))
                throw new NotSupportedException();

            return Convert((State) value);
        }

        public static ImageSource Convert(State state)
        {
            return state.ToImage();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
