/*
 * Turns a bound list into true when it holds at least one item and false otherwise, with
 * IsInverted flipping the result.
 */
namespace Welletec.Pilot.VisualElements.Tools
{
    using System.Collections;
    using System.Globalization;
    using Theme.Tools;

    /// <summary>
    /// Конвертер Collection возвращает значение типа bool
    /// </summary>
    public class CollectionToBooleanConverter : BaseValueConverter
    {
        public bool IsInverted { get; set; }

        protected override object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            var list = (IList) value;
            // A null list counts as empty, so it gives false, or true when IsInverted is set.
            var result = list != null && list.Count > 0;
            return IsInverted ? !result : result;
        }
    }
}
