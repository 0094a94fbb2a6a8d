/*
 * Mounts the virtual drive through WinFsp and unmounts it again. Mount builds the drive from the
 * context's services, wraps it in a host and tries the candidate drive letters in order, keeping
 * the host and its mount point only on the first success. IsMounted and MountPoint read that kept
 * state. Unmount and Dispose release the host and clear both fields, so a later Mount starts from
 * nothing.
 */
using System;
using System.IO;
using Welletec.Pilot.Core;
using Fsp;

namespace Welletec.Pilot.VirtualFileSystem.Fsp
{
    /// <summary>
    /// The drive through WinFsp: mounted on the first free drive letter, the one preferred in the
    /// settings first; every request runs on the storage queue.
    /// </summary>
    public class FspVirtualFileSystem : IVirtualFileSystem
    {
        /// <summary>
        /// Set only after a successful mount and cleared on unmount, so IsMounted is true exactly
        /// while a host is mounted.
        /// </summary>
        private FileSystemHost _host;

        private string _mountPoint;

        public bool IsMounted => _host != null;

        public string MountPoint => _mountPoint;

        public void Mount(IVirtualFileSystemContext context)
        {
            try
            {
                var drive = new FspVirtualDrive(context.Controller, context.OpenedFilesMonitor, context.DeleteQueue, context.TempFileDetector,
                    context.OpenCloseControllers, context.FileTypesStorage, context.Queue, context.LocalCachePath);
                // With one sector per allocation unit, the allocation unit is 4096 bytes; file
                // info is cached for 1000 ms.
                var host = new FileSystemHost(drive)
                {
                    SectorSize = 4096,
                    SectorsPerAllocationUnit = 1,
                    MaxComponentLength = 255,
                    FileInfoTimeout = 1000,
                    CaseSensitiveSearch = false,
                    CasePreservedNames = true,
                    UnicodeOnDisk = true,
                    PersistentAcls = false,
                    FileSystemName = context.ClientName
                };

                // Keeps this initial value only when no letter is offered; otherwise it holds the
                // last failed mount's status for the error message.
                var status = FileSystemBase.STATUS_OBJECT_PATH_NOT_FOUND;
                foreach (var letter in VirtualDriveTools.GetDriveLettersToMount(context.SettingsProvider))
                {
                    var mountPoint = letter + ":";
                    status = host.Mount(mountPoint);
                    // A non-negative NTSTATUS means success; the first letter that mounts wins and
                    // the rest are not tried.
                    if (status >= 0)
                    {
                        _host = host;
                        _mountPoint = mountPoint;
                        return;
                    }
                }

                // No letter could be mounted, so the unused host is released before the error is
                // raised.
                host.Dispose();
                throw new IOException(string.Format("WinFsp could not mount the drive (status 0x{0:X8})", status));
            }
            catch (Exception ex)
            {
                // The listener is told of every failure, including the one thrown above, and the
                // caller still receives the exception.
                context.ExceptionListener.HandleError(ex);
                throw;
            }
        }

        public void Unmount()
        {
            // Makes repeated calls, and Dispose after Unmount, do nothing.
            if (!IsMounted)
                return;
            _host.Unmount();
            _host.Dispose();
            _host = null;
            _mountPoint = null;
        }

        public void Dispose()
        {
            Unmount();
        }
    }
}
