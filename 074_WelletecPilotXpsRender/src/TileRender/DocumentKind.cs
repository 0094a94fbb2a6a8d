/*
 * Whether a rendered document is a PDF or an XPS document.
 */
namespace Welletec.Pilot.XpsRender.TileRender
{
    public enum DocumentKind
    {
        Pdf = 0,
        Xps = 1
    }
}
