/*
 * Mounts and unmounts the storage. Mount receives every dependency it needs, including context,
 * tray controller, chunk size strategy and XPS converter, and IsMounted reports the current state.
 */
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.ECM;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client.PilotStorage
{
    public interface IPilotStorageMounter
    {
        bool IsMounted { get; }
        void Mount(IViewModelContext viewModelContext, IContextWrapper context, ITrayController trayController, IChunkSizeStrategy chunkSizeStrategy, IFileToXpsConverter xpsConverter);
        void Unmount();
    }
}
