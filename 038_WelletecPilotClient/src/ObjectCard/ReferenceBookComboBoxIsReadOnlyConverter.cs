/*
 * WPF converter that makes a reference-book combo box read-only unless its bound configuration
 * string parses as editable; a bound value that is not a string fails the cast.
 */
using Welletec.Pilot.VisualElements.Tools;
namespace Welletec.Pilot.Client.ObjectCard
{
    using System;
    using System.Globalization;
    using Welletec.Pilot.DataClasses;
    using Welletec.Pilot.Theme.Tools;

    public class ReferenceBookComboBoxIsReadOnlyConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !ReferenceBookConfiguration.Parse((string)value).IsEditable;
        }
    }
}
