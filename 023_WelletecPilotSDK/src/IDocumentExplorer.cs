/*
 * Single call that refreshes the document preview.
 */
namespace Welletec.Pilot.SDK
{
    public interface IDocumentExplorer
    {
        void UpdateDocumentPreview();
    }
}
