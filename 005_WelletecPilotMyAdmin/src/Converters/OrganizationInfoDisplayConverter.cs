/*
 * Builds a one-line organization summary by joining name, Inn, address and contact info with
 * single spaces.
 */
using System;
using System.Globalization;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.MyAdmin.Converters
{
    internal class OrganizationInfoDisplayConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any other type yields an empty string. A null member joins as empty, which
            // leaves two adjacent spaces.
            if (!(value is OrganizationInfo orgInfo))
            {
                return string.Empty;
            }
            return orgInfo.Name + " " + orgInfo.Inn + " " + orgInfo.Address + " " + orgInfo.ContactInfo;
        }
    }
}
