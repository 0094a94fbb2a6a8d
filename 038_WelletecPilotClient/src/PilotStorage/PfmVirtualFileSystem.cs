/*
 * Adapts a mounter to the virtual file system interface. Mount builds a threaded mounter and a
 * virtual drive from the context, then mounts that drive through the mounter. The mounted state,
 * the drive letter, unmounting and disposal are all read from or passed to that one mounter.
 */
using Welletec.Pilot.VirtualFileSystem;

namespace Welletec.Pilot.Client.PilotStorage
{
    class PfmVirtualFileSystem : IVirtualFileSystem
    {
        private IPfmMounter _mounter;

        /// <summary>
        /// True only once the mounter reports a drive letter; before Mount the mounter is null, the
        /// letter is null, and this is false.
        /// </summary>
        public bool IsMounted => DriveLetter != null;
        public char? DriveLetter => _mounter?.DriveLetter;

        public void Mount(IVirtualFileSystemContext context)
        {
            _mounter = new PfmMounterThread(
                new PfmMounter(context.ClientName), 
                context.ExceptionListener);

            var drive = new VirtualDrive(context.Controller, context.DeleteQueue, context.OpenedFilesMonitor, context.StateChangedNotifier, context.TempFileDetector, context.VirtualDriveListener, context.StorageSettings, context.LocalCachePath, context.OpenCloseControllers, context.ClientFeatures);
            var driveThread = new VirtualDriveThread(drive, context.Queue);
            _mounter.Mount(driveThread, context.SettingsProvider, context.LocalCachePath);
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
