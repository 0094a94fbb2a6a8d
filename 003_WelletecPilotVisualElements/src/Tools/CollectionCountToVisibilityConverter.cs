/*
 * Shows an element only when the bound value is a collection holding at least Count items; null or
 * non-collection values are always collapsed.
 */
namespace Welletec.Pilot.VisualElements.Tools
{
    using System.Collections;
    using System.Globalization;
    using System.Windows;
    using Theme.Tools;

    /// <summary>
    /// Конвертер ToVisibility.
    /// Использовать если коллекция содержит какой то определенное количество элементов
    /// </summary>
    public class CollectionCountToVisibilityConverter : BaseValueConverter
    {
        public int Count { get; set; }

        protected override object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            var val = value as ICollection;
            // With the default Count of 0 any non-null collection is visible, even an empty one;
            // with Count 3 a collection of 2 items is collapsed.
            return val != null && val.Count >= Count ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
