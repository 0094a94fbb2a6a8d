/*
 * Declares a client type service that imports into a storage item, given context, file saving,
 * selection, import, connection, dialog and navigation dependencies.
 */
using Welletec.Pilot.Client.DocumentImport;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.LocalStorage;
// ReSharper disable once CheckNamespace

namespace Welletec.Pilot.Client.Services.FeatureService
{
    public interface IFeatureService : IClientTypeService
    {
        void Import(IContext context, IClientFileSaver clientFileSaver, IMultiSelectManager multiSelectManager, IXpsImportManager importerManager, IConnectionListener connectionListener,
            IDialogService dialogService, IObject storageItem, INavigationProvider navigationProvider);
    }
}
