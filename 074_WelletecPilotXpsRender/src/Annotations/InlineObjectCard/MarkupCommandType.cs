/*
 * Byte-backed markup kinds numbered implicitly from Point = 0 to Polygon = 12; inserting or
 * reordering members changes those numbers.
 */
namespace Welletec.Pilot.XpsRender.Annotations.InlineObjectCard
{
    public enum MarkupCommandType : byte
    {
        Point,
        Ink,
        TextDecoration,
        Highlight,
        Underline,
        StrikeOut,
        Line,
        Arrow,
        Rectangle,
        Ellipse,
        Polyline,
        Cloud,
        Polygon
    }
}
