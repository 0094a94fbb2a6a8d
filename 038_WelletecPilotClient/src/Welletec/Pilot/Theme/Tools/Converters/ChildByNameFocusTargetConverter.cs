/*
 * One-way WPF converter that maps a FrameworkElement to its descendant whose Name equals
 * ChildName. It also works directly as a XAML markup extension, because ProvideValue returns the
 * converter itself.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Theme.Tools.Converters
{
    class ChildByNameFocusTargetConverter : MarkupExtension, IValueConverter
    {
        public string ChildName { get; set; }

        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var element = value as FrameworkElement;
            // Any value that is not a FrameworkElement, including null, yields null; otherwise
            // LayoutHelper searches the element's children with the name predicate.
            return element == null
                ? null
                : LayoutHelper.FindChildElement<FrameworkElement>(element, x => x.Name == ChildName);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the forward direction is supported.
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        #endregion
    }
}
