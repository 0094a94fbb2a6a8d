/*
 * Lists the two screenshot output formats: JPEG and PNG.
 */
namespace Welletec.Pilot.BimViewer.Tools
{
    public enum ScreenShotOutputType
    {
        Jpeg,
        Png
    }
}
