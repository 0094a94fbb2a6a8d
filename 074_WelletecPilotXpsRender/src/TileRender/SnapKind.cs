/*
 * Kinds of snap point a selection can lock onto, with None meaning no snap.
 */
namespace Welletec.Pilot.XpsRender.TileRender
{
    public enum SnapKind
    {
        None = 0,
        Endpoint = 1,
        Center = 2,
        Intersection = 3,
        Midpoint = 4,
        Perpendicular = 5,
        OnLine = 6
    }
}
