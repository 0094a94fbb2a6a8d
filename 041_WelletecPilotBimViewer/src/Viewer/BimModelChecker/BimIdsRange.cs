/*
 * Describes a value range as two exact bounds, each paired with its own flag saying whether that
 * bound is inclusive or exclusive.
 */
namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker
{
    public class BimIdsRange : IBimIdsValue
    {
        public enum RangeType
        {
            Inclusive,
            Exclusive
        }

        public BimIdsExact MinValue { get; set; }

        public RangeType MinType { get; set; }

        public BimIdsExact MaxValue { get; set; }

        public RangeType MaxType { get; set; }
    }
}
