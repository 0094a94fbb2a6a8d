using System;

namespace Welletec.Pilot.BimViewer.Controls
{
    /// <summary>
    /// A colour map: colours spaced evenly from the low end (0) to the high end (1), blended in
    /// between. Colours are packed as alpha, red, green, blue from the top byte down.
    /// </summary>
    public sealed class ColorRamp
    {
        public static readonly ColorRamp Viridis = new ColorRamp(nameof(Viridis),
            0x440154, 0x3B528B, 0x21908C, 0x5DC863, 0xFDE725);

        public static readonly ColorRamp Turbo = new ColorRamp(nameof(Turbo),
            0x30123B, 0x4686FB, 0x1AE4B6, 0xA2FC3C, 0xFABA39, 0xE4460A, 0x7A0403);

        public static readonly ColorRamp Inferno = new ColorRamp(nameof(Inferno),
            0x000004, 0x420A68, 0x932667, 0xDD513A, 0xFCA50A, 0xFCFFA4);

        public static readonly ColorRamp Grayscale = new ColorRamp(nameof(Grayscale),
            0x000000, 0xFFFFFF);

        public static readonly ColorRamp BlueGreenYellowRed = new ColorRamp(nameof(BlueGreenYellowRed),
            0x0000FF, 0x00FF00, 0xFFFF00, 0xFF0000);

        public static readonly ColorRamp BlueWhiteRed = new ColorRamp(nameof(BlueWhiteRed),
            0x0000FF, 0xFFFFFF, 0xFF0000);

        private readonly uint[] _stops;

        private ColorRamp(string name, params uint[] rgbStops)
        {
            Name = name;
            _stops = rgbStops;
        }

        public string Name { get; }

        /// <summary>
        /// The opaque colour at position t, 0 to 1 (held to that interval).
        /// </summary>
        public uint Sample(double t)
        {
            t = RangeMath.IsFinite(t) ? RangeMath.Clamp(t, 0, 1) : 0;
            var position = t * (_stops.Length - 1);
            var index = Math.Min((int)position, _stops.Length - 2);
            var f = position - index;
            uint from = _stops[index], to = _stops[index + 1];

            uint Channel(int shift) =>
                (uint)Math.Round(RangeMath.Lerp((from >> shift) & 0xFF, (to >> shift) & 0xFF, f)) << shift;

            return 0xFF000000u | Channel(16) | Channel(8) | Channel(0);
        }

        public override string ToString() => Name;
    }
}
