/*
 * Bundles the services a view model reaches through one object: dialogs, context wrapper,
 * connection listener, storage, command controller and event aggregator. All members are getters
 * only, so this interface offers no way to replace a service.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ProjectionsRepository.Pilot.CodeGenerate;
using Welletec.Pilot.ThreeDStorageLinux.Services.DialogService;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.VirtualFileSystem.Commands;
using MessageBox = Welletec.Pilot.Core.MessageBox;

namespace Welletec.Pilot.ThreeDStorageLinux.Stubs
{
    public interface IViewModelContext
    {
        IDialogService DialogService { get; }
        IContextWrapper Context { get; }
        IConnectionListener ConnectionListener { get; }
        IPilotStorage PilotStorage { get; }
        ICommandsController CommandsController { get; }
        IEventAggregator EventAggregator { get; }
    }
}
