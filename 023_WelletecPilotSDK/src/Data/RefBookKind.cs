/*
 * Four reference book kinds; default numbering runs from Enum as 0 to Type as 3.
 */
namespace Welletec.Pilot.SDK.Data
{
    public enum RefBookKind
    {
        Enum,
        Object,
        OrgUnit,
        Type
    }
}
