/*
 * Numeric codes for how a BIM attribute changed, starting at 1.
 */
namespace Welletec.Pilot.BimUtils
{
    public enum BimAttributeColor
    {
        Added = 1,
        Removed = 2,
        Modified = 3,
        AttributesModified = 4
    }
}
