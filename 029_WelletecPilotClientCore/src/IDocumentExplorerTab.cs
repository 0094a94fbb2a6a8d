/*
 * Lets callers ask a document explorer tab to refresh its preview.
 */
namespace Welletec.Pilot.ClientCore
{
    public interface IDocumentExplorerTab
    {
        void UpdateDocumentPreview();
    }
}
