namespace Welletec.Pilot.DataClasses.Markups.Primitives
{
    /// <summary>
    /// Converts <see cref="BorderEffect"/> to/from the compact DTO wire representation.
    /// </summary>
    public static class BorderEffectConverter
    {
        /// <summary>
        /// Converts the wire flags byte into a <see cref="BorderEffect"/> value.
        /// </summary>
        public static BorderEffect FromFlags(byte? flags)
        {
            if (!flags.HasValue) return BorderEffect.None;
            // Only the lowest bit is read; other set bits are ignored, and a missing byte counts
            // as no effect.
            return (flags.Value & 0x01) != 0 ? BorderEffect.Cloud : BorderEffect.None;
        }

        /// <summary>
        /// Converts a <see cref="BorderEffect"/> value into the wire flags byte.
        /// Returns <c>null</c> when the effect is not Cloud.
        /// </summary>
        public static byte? ToFlags(BorderEffect effect)
        {
            // Returns null for anything but Cloud, so the flags field stays unset and FromFlags
            // reads it back as None.
            return effect == BorderEffect.Cloud ? 0x01 : null;
        }
    }
}
