/*
 * Mounts the storage once it is given the context, chunk-size strategy, ECM controller and dialog
 * service it needs, and unmounts it; also exposes the mount state and mount point.
 */
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.VirtualFileSystem
{
    public interface IPilotStorageMounter
    {
        bool IsMounted { get; }
        string MountPoint { get; }

        void Mount(IContextWrapper context, IChunkSizeStrategy chunkSizeStrategy, IEcmStorageController ecmStorageController, IPilotStorageDialogService dialogService);

        void Unmount();
    }
}
