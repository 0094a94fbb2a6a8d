using System;

namespace Welletec.Pilot.XpsMerger
{
    /// <summary>
    /// The merger's zoom steps. A pages view keeps its zoom as an index into Scales; zooming in
    /// and out moves one step, and ActualSizeScale is the index of scale 1.0.
    /// </summary>
    public static class RenderScales
    {
        public static readonly double[] Scales = { 0.25, 0.5, 0.75, 1.0, 1.25, 1.5, 2.0, 3.0, 4.0 };

        public static readonly int ActualSizeScale = Array.IndexOf(Scales, 1.0);

        /// <summary>
        /// The zoom factor at the given step; an index outside Scales throws.
        /// </summary>
        public static double GetScale(int scaleIndex)
        {
            return Scales[scaleIndex];
        }
    }
}
