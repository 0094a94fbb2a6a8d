/*
 * Tooltip value converter: casts the bound value to PersonInfo, returns null when it is null, and
 * otherwise fills the assign-string resource format with the person's display name from
 * OrganisationUtils.
 */
using System;
using System.Globalization;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.Core;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.MyAdmin
{
    public class AssignButtonTooltipConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var info = (PersonInfo)value;
            if (info == null)
                return null;
            return string.Format(Properties.Resources.AssignStringFormat, OrganisationUtils.GetActualDisplayName(info.Person));
        }
    }
}
