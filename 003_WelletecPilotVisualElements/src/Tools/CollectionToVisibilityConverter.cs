/*
 * Maps a bound collection to Visible when it holds one or more items and to Collapsed otherwise.
 */
namespace Welletec.Pilot.VisualElements.Tools
{
    using System.Collections;
    using System.Globalization;
    using System.Windows;
    using Theme.Tools;

    /// <summary>
    /// Конвертер ToVisibility. Использовать если коллекция содержит хоть какое то количество элементов
    /// </summary>
    public class CollectionToVisibilityConverter : BaseValueConverter
    {
        public bool IsInverter { get; set; }

        protected override object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            var val = value as ICollection;
            bool isVisible = val != null && val.Count > 0;
            // Inversion runs after the emptiness test, so with IsInverter set an empty collection,
            // null or a non-collection value becomes Visible.
            if (IsInverter)
            {
                isVisible = !isVisible;
            }

            return isVisible ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
