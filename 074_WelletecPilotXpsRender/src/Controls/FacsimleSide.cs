/*
 * Five values: the four sides of a rectangle plus Default.
 */
namespace Welletec.Pilot.XpsRender.Controls
{
    // ReSharper disable InconsistentNaming
    public enum FacsimleSide
    {
        Left,
        Top,
        Right,
        Bottom,
        Default,
    }
}
