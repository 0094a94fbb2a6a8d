/*
 * Levels of uniqueness enforcement for an attribute, from none through warning to prohibition.
 */
namespace Welletec.Pilot.Core
{
    public enum AttributeUniquenessType
    {
        NotUnique,
        Warning,
        Prohibition
    }
}
