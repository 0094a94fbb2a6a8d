/*
 * Turns an AccessType into its localized caption for display: Allow and Deny map to resource
 * strings, and any other enum value throws NotSupportedException carrying the value's name.
 */
using System;
using System.Globalization;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.Dialogs.SharingSettings.Tools
{
    public class AccessTypeConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Input that is not a boxed AccessType makes this unboxing cast throw.
            var type = (AccessType) value;
            switch (type)
            {
                case AccessType.Allow:
                    return Resources.AccessTypeAllow;
                case AccessType.Deny:
                    return Resources.AccessTypeDeny;
                default:
                    throw new NotSupportedException(type.ToString());
            }
        }
    }
}
