/*
 * Creates a new DocumentExplorerTab around the given tab host on every call and keeps no state of
 * its own.
 */
using Welletec.Pilot.ClientCore;

namespace Welletec.Pilot.Client.Services.DocumentExplorerService
{
    class DocumentExplorerService : IDocumentExplorerService
    {
        public IDocumentExplorerTab GetDocumentExplorerTab(TabHostViewModel tabHostModel)
        {
            return new DocumentExplorerTab(tabHostModel);
        }
    }
}
