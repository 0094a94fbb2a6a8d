/*
 * Lists three render modes, taken by the viewer, preview and divider calls.
 */
namespace Welletec.Pilot.XpsRender.Viewer
{
    public enum RenderMode
    {
        Regular,
        Optimized,
        Turbo
    }
}
