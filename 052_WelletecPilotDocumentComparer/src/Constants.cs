/*
 * Shared numeric tolerances for the comparer, fixed at compile time.
 */
namespace Welletec.Pilot.DocumentComparer
{
    internal static class Constants
    {
        internal const double SHIFT_TOLERANCE = 8;
        internal const double COMPARISION_MATCH_PRECISION = 0.90;
    }
}
