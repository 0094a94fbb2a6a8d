/*
 * Three uniqueness levels for an attribute value; NotUnique is the zero default.
 */
namespace Welletec.Pilot.DataClasses
{
    public enum AttributeUniquenessType
    {
        NotUnique,
        Warning,
        Prohibition
    }
}
