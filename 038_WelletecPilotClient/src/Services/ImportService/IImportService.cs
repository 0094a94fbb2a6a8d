/*
 * Single import entry point that takes the context, selection manager, XPS import manager,
 * connection listener, dialogs and navigation provider as arguments.
 */
using Welletec.Pilot.Client.DocumentImport;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.Client.Services.ImportService
{
    public interface IImportService
    {
        void Import(IContextWrapper context, IMultiSelectManager multiSelectManager, IXpsImportManager importerManager, IConnectionListener connectionListener, IDialogService dialogService, INavigationProvider navigationProvider);
    }
}
