/*
 * Creates the state listeners for a storage on Windows. One is a ShellHelperThread that forwards
 * changes to ShellHelper. The other is the extension listener wrapped in a
 * ProjectItemStateListenerDispatcher on the UI thread dispatcher.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Controls;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using System.Collections.Generic;
using Welletec.Pilot.Client.WinAPI;

namespace Welletec.Pilot.Client.PilotStorage
{
    class ProjectItemStateListenerFactoryWin : IProjectItemStateListenerFactory
    {
        private readonly IExtensionsService _extensionsService;
        private readonly IDialogService _dialogService;
        private readonly VirtualFileSystemKind _virtualFileSystemKind;

        public ProjectItemStateListenerFactoryWin(IExtensionsService extensionsService, IDialogService dialogService, VirtualFileSystemKind virtualFileSystemKind)
        {
            _extensionsService = extensionsService;
            _dialogService = dialogService;
            _virtualFileSystemKind = virtualFileSystemKind;
        }

        /// <summary>
        /// The iterator runs on each enumeration, so enumerating the result twice creates new
        /// listener instances each time.
        /// </summary>
        public IEnumerable<IProjectItemStateListener> CreateListeners(IPilotStorageInfo pilotStorageInfo)
        {
            // With the Pfm file system kind, the shell helper receives only state changes, not
            // added, removed or edited items.
            var stateChangesOnly = _virtualFileSystemKind == VirtualFileSystemKind.Pfm;
            yield return new ShellHelperThread(new ShellHelper(pilotStorageInfo), stateChangesOnly);
            yield return new ProjectItemStateListenerDispatcher(new ExtensionPilotStorageListener(_extensionsService, pilotStorageInfo), _dialogService.UiThreadDispatcher, 6);
        }
    }
}
