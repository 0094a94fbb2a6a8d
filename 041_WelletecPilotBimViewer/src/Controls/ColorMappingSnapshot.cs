namespace Welletec.Pilot.BimViewer.Controls
{
    /// <summary>
    /// The colour mapping of a scalar legend as it stood when taken: the chosen range, the colour
    /// map, whether it runs high to low, and what happens outside the range.
    /// </summary>
    public sealed class ColorMappingSnapshot
    {
        public ColorMappingSnapshot(double minimum, double maximum, ColorRamp ramp, bool isReversed, OutsideRangeBehavior outsideRange)
        {
            Minimum = minimum;
            Maximum = maximum;
            Ramp = ramp;
            IsReversed = isReversed;
            OutsideRange = outsideRange;
        }

        public double Minimum { get; }

        public double Maximum { get; }

        public ColorRamp Ramp { get; }

        public bool IsReversed { get; }

        public OutsideRangeBehavior OutsideRange { get; }

        /// <summary>
        /// The colour at position t of the chosen range (0 its minimum, 1 its maximum), the map
        /// read the other way round when reversed.
        /// </summary>
        public uint SampleNormalized(double t)
        {
            return Ramp.Sample(IsReversed ? 1 - t : t);
        }
    }
}
