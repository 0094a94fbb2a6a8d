/*
 * Conversion choice for org-unit attribute values; None is the zero default.
 */
namespace Welletec.Pilot.DataClasses
{
    public enum OrgUnitAttibuteValueConverter
    {
        None,
        ParentDepartment
    }
}
