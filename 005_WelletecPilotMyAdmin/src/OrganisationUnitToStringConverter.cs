/*
 * Value converter giving a label for an organisation unit by its kind: the org-unit resource for
 * units, and chief or common position text chosen by IsBoss for any other kind.
 */
using System;
using System.Globalization;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.MyAdmin.Properties;
using Welletec.Pilot.Theme.Tools;

namespace Welletec.Pilot.MyAdmin
{
    public class OrganisationUnitToStringConverter : BaseValueConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var ou = (DOrganisationUnit)value;
            if (ou.Kind == OrgUnitKind.OrgUnit)
                return Properties.Resources.OrganisationUnit;
            // Person kind returns the enum value itself, not a resource string.
            if (ou.Kind == OrgUnitKind.Person)
                return ou.Kind;
            return ou.IsBoss ? Resources.ChiefPosition : Resources.CommonPosition;
        }
    }
}
