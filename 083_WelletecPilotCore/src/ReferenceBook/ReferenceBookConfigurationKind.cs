/*
 * Reference book configuration kinds, numbered implicitly from 0 to 3 in the order they are
 * declared.
 */
namespace Welletec.Pilot.Core.ReferenceBook
{
    public enum ReferenceBookConfigurationKind
    {
        Enum,
        Object,
        OrgUnit,
        Type
    }
}
