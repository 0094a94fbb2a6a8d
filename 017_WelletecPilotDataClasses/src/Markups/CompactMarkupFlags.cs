/*
 * Holds a bit mask for a flags byte, where the lowest bit marks a cloud border.
 */
using Welletec.Pilot.DataClasses.Markups.Primitives;

namespace Welletec.Pilot.DataClasses.Markups
{
    public static class CompactMarkupFlags
    {
        public const byte CloudBorder = 0b00000001;
    }
}
