/*
 * Property names available for sorting: date or volume.
 */
namespace Welletec.Pilot.BimUtils.CollisionDetector
{
    public enum SortingPropertyName
    {
        Date,
        Volume
    }
}
