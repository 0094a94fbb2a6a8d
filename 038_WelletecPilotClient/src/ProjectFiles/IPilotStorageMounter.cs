/*
 * Mounts storage with a context wrapper and tray controller, unmounts it, and reports mount
 * status.
 */
using Welletec.Pilot.Client.Tools;

namespace Welletec.Pilot.Client.ProjectFiles
{
    public interface IPilotStorageMounter
    {
        bool IsMounted { get; }
        void Mount(IContextWrapper context, ITrayController trayController);
        void Unmount();
    }
}
