/*
 * Holds two one-way WPF converters for the sharing settings view. One maps an inheritance mode to
 * its localized caption; the other reports whether every item in a bound list is an inheritable
 * access record.
 */
using System;
using System.Globalization;
using System.Linq;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Theme.Tools;
using System.Windows.Data;
using System.Windows.Markup;
using Welletec.Pilot.Client.SharingSettings;
using System.Collections;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Dialogs.SharingSettings.Tools
{
    internal class InheritanceTooltipConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            AccessInheritance inh;

            // Input that is not an AccessInheritance, including null, yields null rather than
            // throwing. Values outside the three handled cases also give null.
            if (value is AccessInheritance)
            {
                inh = (AccessInheritance)value;
            }

            else
            {
                return null;
            }

            switch (inh)
            {
                case AccessInheritance.None:
                    return Resources.InheritanceNone;
                case AccessInheritance.InheritUntilSecret:
                    return Resources.InheritanceUntilSecret;
                case AccessInheritance.InheritWholeSubtree:
                    return Resources.InheritanceWholeSubtree;
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// As a MarkupExtension that returns itself, it can be used inline in XAML without declaring a
    /// resource.
    /// </summary>
    internal class AllInheritableConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Input that is not an IList gives false. An empty list gives true, because All holds
            // over no items. Cast throws if any item is not an AccessRecordViewModel.
            var list = value as IList;
            if (list == null)
            {
                return false;
            }
            return list.Cast<AccessRecordViewModel>().All(x => x.IsInheritable);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
