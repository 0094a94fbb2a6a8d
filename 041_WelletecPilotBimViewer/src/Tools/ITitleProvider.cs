/*
 * Exposes a read-only title string.
 */
namespace Welletec.Pilot.BimViewer.Tools
{
    public interface ITitleProvider
    {
        string Title { get; }
    }
}
