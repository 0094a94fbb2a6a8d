/*
 * Passes an extension's request to refresh the document preview straight to the client's document
 * explorer tab, which is given once at construction and kept for the object's whole life.
 */
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    /// <summary>
    /// The extensions' document explorer: the client's document explorer tab.
    /// </summary>
    public class PluginDocumentExplorer : IDocumentExplorer
    {
        private readonly IDocumentExplorerTab _documentExplorerTab;

        public PluginDocumentExplorer(IDocumentExplorerTab documentExplorerTab)
        {
            _documentExplorerTab = documentExplorerTab;
        }

        public void UpdateDocumentPreview()
        {
            _documentExplorerTab.UpdateDocumentPreview();
        }
    }
}
