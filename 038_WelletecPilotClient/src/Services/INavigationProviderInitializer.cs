/*
 * A navigation provider receives all its collaborators in one Initialize call: dialogs, connection
 * listener, tab navigation, storage, navigation commands, data initialization, extensions observer
 * and view model context.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Extensions;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem;

namespace Welletec.Pilot.Client.Services
{
    public interface INavigationProviderInitializer
    {
        void Initialize(IDialogService dialogService,
            IConnectionListener connectionListener,
            ITabNavigationProvider tabNavigationProvider,
            IPilotStorage pilotStorage,
            INavigationCommandProvider navigationCommandProvider,
            IDataInitializeService initializeService,
            IExtensionsObserver extensionObserver,
            IViewModelContext viewModelContext);
    }
}
