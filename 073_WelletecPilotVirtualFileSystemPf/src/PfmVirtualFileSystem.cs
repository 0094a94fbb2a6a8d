/*
 * Sets up a Pfm-backed virtual file system. Mount builds a VirtualDrive from the context, wraps it
 * in a VirtualDriveThread tied to the context queue, and hands it to a PfmMounter running on its
 * own thread, so Mount returns before the drive is ready. IsMounted and MountPoint read the
 * mounter's drive letter, which stays null until subst has mapped it.
 */
using Welletec.Pilot.VirtualFileSystem.Settings;

namespace Welletec.Pilot.VirtualFileSystem.Pfm
{
    public class PfmVirtualFileSystem : IVirtualFileSystem
    {
        private IPfmMounter _mounter;

        public bool IsMounted => !string.IsNullOrEmpty(MountPoint);

        public string MountPoint => _mounter?.DriveLetter?.ToString();

        public IVirtualDrive VirtualDrive { get; private set; }

        public void Mount(IVirtualFileSystemContext context)
        {
            _mounter = new PfmMounterThread(new PfmMounter(context.ClientName), context.ExceptionListener);

           this.VirtualDrive = new VirtualDrive(context.Controller, context.DeleteQueue, context.OpenedFilesMonitor, context.TempFileDetector,
               context.VirtualDriveListener, context.StorageSettings, context.LocalCachePath, context.OpenCloseControllers, context.ClientFeatures, context.StorageDispatcher);
            var thread = new VirtualDriveThread(this.VirtualDrive, context.Queue);

            _mounter.Mount(thread, context.SettingsProvider, context.LocalCachePath);
        }
        

        public void Unmount()
        {
            _mounter?.Unmount();
        }

        public void Dispose()
        {
            _mounter?.Dispose();
        }
    }
}
