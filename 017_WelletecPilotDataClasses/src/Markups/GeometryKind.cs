/*
 * Byte-backed enum of five geometry shapes, implicitly numbered 0 to 4 in declaration order, so
 * reordering changes values.
 */
namespace Welletec.Pilot.DataClasses.Markups
{
    public enum GeometryKind : byte
    {
        Rect,
        Line,
        Vertices,
        Ink,
        QuadPoints
    }
}
