/*
 * Decides whether an attribute caption is shown for a card control. Formula attributes hide it.
 * Read-only extended date controls that show a days or time editor also hide it, unless the
 * attribute is named "deadlineDate". Any other value shows it, including values that are not view
 * models.
 */
using Welletec.Pilot.ClientCore.ObjectCard.Controls;
using Welletec.Pilot.ClientCore.ObjectCard.ExtendedDateTime;
using Welletec.Pilot.DataClasses;
using Microsoft.Xaml.Behaviors.Core;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Welletec.Pilot.ClientCore.ObjectCard.Tools
{
    public class IsAttributeCaptionVisibleConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is CardControlViewModel cardControlViewModel)
            {
                if (cardControlViewModel.Attribute.Type == MAttrType.Formula)
                {
                    return false;
                }
            }

            if (value is ExtendedDateTimeCardControlViewModel vm && vm.IsReadOnly && vm.Attribute.Name != "deadlineDate")
            {
                if (vm.DateTimeViewModel.ShowDaysEditor || vm.DateTimeViewModel.ShowTimeEditor)
                {
                    return false;
                }
            }

            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns itself, so XAML can use the converter directly as a markup extension without
        /// declaring a resource.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
