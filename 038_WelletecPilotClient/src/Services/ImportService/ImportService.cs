/*
 * Implements the import contract with an Import method that accepts the context, selection,
 * importer, connection, dialog and navigation objects and does nothing.
 */
using Welletec.Pilot.Client.DocumentImport;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Services.ImportService
{
    public class ImportService : IImportService
    {
        public void Import(IContextWrapper context, IMultiSelectManager multiSelectManager, IXpsImportManager importerManager, IConnectionListener connectionListener, IDialogService dialogService, INavigationProvider navigationProvider)
        {
        }
    }
}
