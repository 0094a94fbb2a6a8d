/*
 * Minimal page abstraction with a read-only size and a write-only render transform.
 */
using System.Windows.Media;

namespace Welletec.Pilot.XpsRender.Printer.PrinterManager
{
    public interface IFixedPage
    {
        double Height { get; }
        double Width { get; }
        Transform RenderTransform { set; }
    }
}
