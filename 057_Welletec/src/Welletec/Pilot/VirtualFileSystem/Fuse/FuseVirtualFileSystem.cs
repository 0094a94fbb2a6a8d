/*
 * Mounts the FUSE drive for a client. It builds the drive from the context's services, wraps it so
 * its calls go through the context's queue, and mounts it under a mounter named from the client;
 * unmounting disposes that mounter.
 */
using System;
using Tmds.Fuse;

namespace Welletec.Pilot.VirtualFileSystem.Fuse
{
    public class FuseVirtualFileSystem : IVirtualFileSystem
    {
        private FuseMounter _fuseMounter;

        public bool IsMounted => _fuseMounter != null;

        public string MountPoint => _fuseMounter?.MountPoint;
        public IFuseFileSystem VirtualDrive { get; private set; }

        public void Mount(IVirtualFileSystemContext context)
        {
            // Any failure while building or mounting is passed to the context's exception listener
            // and then rethrown, so the caller still sees it.
            try
            {
                _fuseMounter = new FuseMounter(context.ClientName);
                var origVd = new FuseVirtualDrive(context.Controller, context.OpenedFilesMonitor, context.DeleteQueue, context.TempFileDetector, context.OpenCloseControllers, context.FileTypesStorage);
                VirtualDrive = new FuseVirtualDriveThread(origVd, context.Queue);
                _fuseMounter.Mount(VirtualDrive);
            }
            catch (Exception ex)
            {
                context.ExceptionListener.HandleError(ex);
                throw;
            }
        }

        public void Unmount()
        {
            // Unmount and Dispose are no-ops once the mounter has been cleared, so calling either
            // more than once does no harm.
            if (!IsMounted) return;
            _fuseMounter.Dispose();
            _fuseMounter = null;
        }

        public void Dispose()
        {
            Unmount();
        }
    }
}
