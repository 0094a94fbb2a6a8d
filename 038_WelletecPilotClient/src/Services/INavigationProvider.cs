/*
 * Extends INavigation with three things: showing an object for a navigation target, wiring
 * dialogs, connection, tabs, storage, commands, initialization and extensions through Initialize,
 * and keeping a selection per tab type.
 */
namespace Welletec.Pilot.Client.Services
{
    using System.Collections.Generic;
    using Common;
    using Extensions;
    using Welletec.Pilot.Client.PilotStorage;
    using global::Welletec.Pilot.LocalStorage;

    public interface INavigationProvider : INavigation
    {
        void ShowObject(NavigationTarget target);
        void Initialize(IDialogService dialogService,
            IConnectionListener connectionListener,
            ITabNavigationProvider tabNavigationProvider, 
            IPilotStorage pilotStorage, 
            INavigationCommandProvider navigationCommandProvider, 
            IDataInitializeService initializeService, 
            IExtensionsObserver extensionObserver,
            IViewModelContext viewModelContext);
        /// <summary>
        /// ShelveSelection stores identifiers under a NavTargetType, and PullOutSelection returns
        /// them for that same type.
        /// </summary>
        void ShelveSelection(NavTargetType tabType, List<System.Guid> selection);
        List<System.Guid> PullOutSelection(NavTargetType tabType);
    }
}
