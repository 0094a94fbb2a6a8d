/*
 * Returns the document explorer tab belonging to a given TabHostViewModel.
 */
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem;

namespace Welletec.Pilot.Client.Services.DocumentExplorerService
{
  public interface IDocumentExplorerService
    {
        IDocumentExplorerTab GetDocumentExplorerTab(TabHostViewModel tabHostModel);
    }
}
