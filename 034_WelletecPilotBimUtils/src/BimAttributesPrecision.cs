/*
 * Holds a single shared integer constant used as a rounding factor for attribute values.
 */
namespace Welletec.Pilot.BimUtils
{
    public static class BimAttributesPrecision
    {
        public const int ATTRIBUTES_ROUND_FACTOR = 4;
    }
}
