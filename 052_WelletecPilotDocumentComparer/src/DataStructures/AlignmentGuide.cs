/*
 * Immutable description of one alignment guide, fixed at construction: its viewport offset, its
 * side, and whether it is anchored.
 */
namespace Welletec.Pilot.DocumentComparer.DataStructures
{
    public sealed class AlignmentGuide
    {
        public AlignmentGuide(double viewportOffset, GuideSide side, bool isAnchored)
        {
            ViewportOffset = viewportOffset;
            Side = side;
            IsAnchored = isAnchored;
        }

        public double ViewportOffset { get; }
        public GuideSide Side { get; }

        public bool IsAnchored { get; }
    }
}
