/*
 * Lets plugins ask for a document preview refresh by forwarding to an inner IDocumentExplorer,
 * which must not be null.
 */
namespace Welletec.Pilot.PluginObjects.ExportObjects
{
    using System;
    using System.ComponentModel.Composition;
    using SDK;

    [Export(typeof(IDocumentExplorer))]
    class DocumentExplorer : IDocumentExplorer
    {
        private readonly IDocumentExplorer _documentExplorer;
        
        public DocumentExplorer(IDocumentExplorer documentExplorer)
        {
            if (documentExplorer == null)
            {
                throw new ArgumentNullException(nameof(documentExplorer));
            }

            _documentExplorer = documentExplorer;
        }

        public void UpdateDocumentPreview()
        {
            // Takes no argument and returns no result: the refresh is entirely the inner
            // explorer's work.
            _documentExplorer.UpdateDocumentPreview();
        }
    }
}
