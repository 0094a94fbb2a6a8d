using System.Linq;

namespace Welletec.Pilot.BimViewer.Controls
{
    public static class ColorRampExtensions
    {
        private const int PALETTE_SIZE = 256;

        /// <summary>
        /// The ramp sampled evenly into the renderer's palette, ARGB packed.
        /// </summary>
        public static uint[] GetColors(this ColorRamp ramp)
        {
            return Enumerable.Range(0, PALETTE_SIZE).Select(i => ramp.Sample((double)i / (PALETTE_SIZE - 1))).ToArray();
        }
    }
}
