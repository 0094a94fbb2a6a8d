/*
 * Builds tooltip hint text by stripping underscores from a hint and appending the input gesture in
 * parentheses. The single-value form reads Hint and InputGestureText from an IDelegateCommandBase.
 * The multi-value form takes the hint, the gesture and a fallback hint from the binding array.
 * Both forms end in ConvertCore.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Data;
using System.Windows.Markup;

namespace Welletec.Pilot.Theme.Tools.Converters
{
    public class CommandToHintMessageConverter : MarkupExtension, IMultiValueConverter, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var command = value as IDelegateCommandBase;
            if (command == null)
            {
                return null;
            }

            // The "[_]" pattern removes every underscore, so "_Save" becomes "Save". A null Hint
            // stays null.
            var hint = command.Hint != null ? Regex.Replace(command.Hint, "[_]", "") : null;
            return string.IsNullOrEmpty(command.InputGestureText) ? hint : ConvertCore(hint, command.InputGestureText);
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // здесь возвращается действительный хинт, у которого убиты все подчеркивания
            var hint = values.Length == 0 ? null : values[0] as string;
            hint = hint != null ? Regex.Replace(hint, "[_]", "") : null;

            // если все же действительный хинт вернуть не удалось, то берется оригинал из кода
            hint = hint ?? (values.Length > 2 ? values[2] as string : null);

            var inputGesture = values.Length > 1 ? values[1] as string : null;
            return ConvertCore(hint, inputGesture);
        }

        private object ConvertCore(string hint, string inputGesture)
        {
            // Example: hint "Save" with gesture "Ctrl+S" gives "Save (Ctrl+S)". A null or empty
            // gesture returns the hint unchanged, which may itself be null.
            return !string.IsNullOrEmpty(inputGesture) ? hint + " (" + inputGesture + ")" : hint;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
