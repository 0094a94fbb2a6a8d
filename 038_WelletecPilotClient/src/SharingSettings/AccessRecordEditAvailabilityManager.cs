/*
 * Attaches an edit-limitation reason to WPF elements and converts such a reason into a boolean for
 * bindings. Elements with no reason set read None, which is the default in the property metadata.
 * The converter turns None into true and every other reason into false. A binding to IsEnabled,
 * for example, therefore allows editing only when nothing limits it.
 */
namespace Welletec.Pilot.Client.SharingSettings
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    internal class AccessRecordEditAvailabilityManager : IValueConverter
    {
        public static readonly DependencyProperty EditLimitationReasonProperty =
            DependencyProperty.RegisterAttached("EditLimitationReason", typeof(EditLimitationReason), typeof(AccessRecordEditAvailabilityManager), new PropertyMetadata(EditLimitationReason.None));

        public static void SetEditLimitationReason(DependencyObject element, EditLimitationReason value)
        {
            element.SetValue(EditLimitationReasonProperty, value);
        }

        public static EditLimitationReason GetEditLimitationReason(DependencyObject element)
        {
            return (EditLimitationReason)element.GetValue(EditLimitationReasonProperty);
        }

        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed EditLimitationReason. A null or any other type throws on
            // the cast.
            return (EditLimitationReason)value == EditLimitationReason.None;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: a binding that writes back throws.
            throw new NotSupportedException();
        }

        #endregion
    }

}
