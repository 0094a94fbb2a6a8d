/*
 * Lists the two view modes exposed by IXpsRenderViewModel.ViewMode.
 */
namespace Welletec.Pilot.XpsRender.Viewer
{
    public enum ViewMode
    {
        Preview,
        Presentation
    }
}
