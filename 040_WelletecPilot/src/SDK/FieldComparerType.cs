/*
 * Chooses how field values compare; Default is zero, the value of uninitialized fields.
 */
namespace Welletec.Pilot.SDK
{
    public enum FieldComparerType
    {
        Default = 0,
        OrgUnitTitle,
        UserStateTitle
    }
}
