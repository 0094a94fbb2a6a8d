/*
 * Picks a directory under the user's home folder, named after the client, and mounts a FUSE file
 * system on it. The constructor fixes the path once, Mount creates the directory and mounts on it,
 * and Dispose lazily unmounts and then removes the directory. If the AppDomain allows multiple
 * instances, an existing directory is left alone and a numbered sibling is used instead.
 */
using System;
using System.Linq;
using Tmds.Fuse;
using Directory = System.IO.Directory;
using Path = System.IO.Path;

namespace Welletec.Pilot.VirtualFileSystem.Fuse
{
    internal  class FuseMounter : IDisposable
    {
        /// <summary>
        /// Numbered suffixes run from 2 up to one less than this, so 18 alternatives are tried.
        /// </summary>
        private const int MAX_MOUNT_POINT_ATTEMPTS = 20;
        private readonly string _clientName;
        private readonly string _mountPoint;

        /// <summary>
        /// Stays null until Mount runs, and both MountPoint and Dispose check for that.
        /// </summary>
        private IFuseMount _mount;

        public FuseMounter(string clientName)
        {
            _clientName = clientName;
            // Resolved in the constructor, so any FuseException from choosing the path is thrown
            // when the mounter is created.
            _mountPoint = GetMountPoint();
        }

        private string GetMountPoint()
        {
            var basePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), _clientName);
            var mountPointFormat = basePath;

            var driversList = Directory.GetLogicalDrives();
            // A missing value counts as false, which takes the single-instance path and reclaims
            // the base directory.
            var multInstanceSupport = (bool)(AppDomain.CurrentDomain.GetData("IsMultiInstanceAllowed") ?? false);
            if (!multInstanceSupport)
            {
                try
                {
                    if (driversList.Contains(mountPointFormat))
                    {
                        // A leftover mount at this path is detached before the directory is
                        // deleted.
                        Tmds.Fuse.Fuse.LazyUnmount(mountPointFormat);
                    }

                    if (Directory.Exists(mountPointFormat))
                    {
                        // Non-recursive delete, so a non-empty directory throws, and that is
                        // reported as a FuseException.
                        Directory.Delete(mountPointFormat);
                    }

                    return mountPointFormat;
                }
                catch (Exception ex)
                {
                    throw new FuseException($"Mount point is not available! {ex}");
                }
            }
           return ResolveMountPoint(basePath, mountPointFormat, driversList);
        }

        private string ResolveMountPoint(string mountPoint, string mountPointFormat, string[] driversList)
        {
            if (!Directory.Exists(mountPointFormat))
            {
                if (driversList.Contains(mountPointFormat))
                {
                    Tmds.Fuse.Fuse.LazyUnmount(mountPointFormat);
                }
                return mountPointFormat;
            }

            // For a base of ~/client, this tries client_2 through client_19 and takes the first
            // one that does not exist.
            for (int i = 2; i < MAX_MOUNT_POINT_ATTEMPTS; i++)
            {
                var path = $"{mountPoint}_{i}";
                if (!Directory.Exists(path))
                {
                    if (driversList.Contains(path))
                    {
                        Tmds.Fuse.Fuse.LazyUnmount(path);
                    }
                    return path;
                }
            }
            throw new FuseException("No ids available for mount point!");
        }

        public string MountPoint
        {
            // Read from the live mount, so it is null before Mount even though the path is already
            // chosen.
            get { return _mount?.MountPoint; }
        }

        public void Mount(IFuseFileSystem fs)
        {
            if (!Directory.Exists(_mountPoint))
            {
                Directory.CreateDirectory(_mountPoint);
            }

            _mount = Tmds.Fuse.Fuse.Mount(_mountPoint, fs, null);
        }

        public void Dispose()
        {
            if (_mount != null)
            {
                _mount.LazyUnmount();
            }
            // Also runs when Mount was never called; the delete is non-recursive.
            if (Directory.Exists(_mountPoint))
            {
                Directory.Delete(_mountPoint);
            }
        }
    }
}
