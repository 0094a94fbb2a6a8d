namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// Представляет конвертер для преобразования значений bool к другим объектам.
    /// </summary>
    public class BooleanToObjectConverter : BaseValueConverter
    {
        public object TrueValue { get; set; }

        public object FalseValue { get; set; }

        protected override object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null and false both give FalseValue. A boxed value that is neither bool nor null
            // makes the cast throw.
            if ((bool?)value != true)
                return FalseValue;
            return TrueValue;
        }
    }
}
