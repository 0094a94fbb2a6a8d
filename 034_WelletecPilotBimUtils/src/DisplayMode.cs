/*
 * Lists the display styles available for rendering a model, numbered 0 to 5.
 */
namespace Welletec.Pilot.BimUtils
{
    public enum DisplayMode
    {
        FacesAndEdges = 0,
        FacesOnly = 1,
        EdgesOnly = 2,
        Flat = 3,
        Transparent = 4,
        Edged = 5
    }
}
