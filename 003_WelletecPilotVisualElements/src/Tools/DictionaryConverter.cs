namespace Welletec.Pilot.VisualElements.Tools
{
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Data;
   
    /// <summary>
    /// Конвертер для строковых значений. Позволяет сопоставить значение заранее определенным значением
    /// </summary>
    public class DictionaryConverter : ObservableCollection<DictionaryEntry>, IValueConverter
    {
        /// <summary>
        /// Автоматически создается при инициализации разметки.
        /// Соотвествует Value=Default из Xaml
        /// </summary>
        public object DefaultValue { get; set; }

        /// <summary>
        /// Entries are declared as child elements in XAML, because the converter is itself the
        /// collection.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Linear search where the first matching entry wins. object.Equals needs matching key
            // types: a boxed int 1 does not match the string "1". An entry with a null Key matches
            // a null value.
            var entry = this.FirstOrDefault(x => Equals(x.Key, value));
            return  entry == null ? DefaultValue : entry.Value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: bindings must not push values back through this converter.
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Объект, представляющий пару ключ/значение
    /// </summary>
    public class DictionaryEntry
    {
        /// <summary>
        /// Ключ объекта
        /// </summary>
        public object Key { get; set; }

        /// <summary>
        /// Значение объекта
        /// </summary>
        public object Value { get; set; }
    }
}
