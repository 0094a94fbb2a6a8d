/*
 * Mounts a PFM-backed virtual drive and maps its mount folder to a drive letter through subst.
 * Mount retries InitPfm, which prepares a fresh storage folder, checks that PFM is installed,
 * creates the mount over two pipes and then hands the other pipe ends to the marshaller's Serve
 * call. The mount folder is mapped to a drive letter and hidden before Serve is called. Unmount
 * reverses this: it closes Explorer windows on the drive, removes the subst mapping and then
 * unmounts the PFM mount. _driveLetter and _mount are shared between these two paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings.SettingsFeatures;
using Welletec.Pilot.Client.ProjectFiles.VirtualFileSystem;
using Welletec.Pilot.Client.ProjectFiles.VirtualFileSystem.Pismo;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Core;
using Microsoft.Win32.SafeHandles;

namespace Welletec.Pilot.Client.ProjectFiles
{
    class PfmMounter : IPfmMounter
    {
        /// <summary>
        /// Null until a subst mapping succeeds and again after Unmount.
        /// </summary>
        private char? _driveLetter;
        private readonly string _clientName;
        private string _storageFileName;
        private PfmMount _mount;

        public PfmMounter(string clientName)
        {
            _clientName = clientName;
        }

        public char? DriveLetter
        {
            get { return _driveLetter; }
        }

        /// <summary>
        /// Despite its name, remainingTries counts the attempts made, so InitPfm runs at most three
        /// times with a 50 ms pause between failures. The third failure is rethrown wrapped in a
        /// TargetInvocationException. A successful call returns only when InitPfm returns, which
        /// includes the marshaller's Serve call.
        /// </summary>
        public void Mount(IVirtualDrive virtualDrive, ISettingsProvider settingsProvider)
        {
            var remainingTries = 0;
            while (true)
            {
                remainingTries++;
                try
                {
                    InitPfm(virtualDrive, settingsProvider);
                    return;
                }
                catch (Exception ex)
                {
                    if (remainingTries >= 3)
                    {
                        throw new System.Reflection.TargetInvocationException(ex);
                    }
                    Thread.Sleep(50);
                }
            }
        }

        /// <summary>
        /// The drive letter is released before the mount because the letter is substituted onto the
        /// mount folder.
        /// </summary>
        public void Unmount()
        {
            if (DriveLetter != null)
            {
                var driveInfo = new DriveInfo(DriveLetter.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                Welletec.Pilot.VisualElements.Tools.Explorer.Close(driveInfo.Name);
                SubstCmd.UnmountSafely(DriveLetter.Value);
                _driveLetter = null;
            }

            if (_mount != null)
                _mount.Unmount(PfmUnmountFlag.background);
        }

        private void InitPfm(IVirtualDrive virtualDrive, ISettingsProvider settingsProvider)
        {
            {
                // A new GUID folder per call gives each attempt its own storage path. Its last
                // segment is clientName plus the drive label, which is also the name searched for
                // among the old mount points.
                var path = Path.Combine(SpecialDirectoryProvider.LocalStorageDirectory, Guid.NewGuid().ToString());
                Directory.CreateDirectory(path);
                string mountFolder = _clientName + VirtualDriveLabel.Value;
                RunSafe(() => RemoveOldMountPoints(mountFolder));
                _storageFileName = Path.Combine(path, mountFolder);
            }

            uint stat;
            stat = PfmStatic.InstallCheck();
            // Installed is treated as success. Any status other than oldVersion or notInstalled
            // also falls through to the API factory.
            if (stat == PfmInst.installed)
            {
                stat = 0;
            }
            if (stat == PfmInst.oldVersion)
            {
                throw new PfmIsOutdatedException();
            }

            if (stat == PfmInst.notInstalled)
            {
                throw new PfmIsNotInstalledException();
            }

            PfmApi pfmApi;

            stat = PfmStatic.ApiFactory(out pfmApi);
            if (stat != 0)
            {
                throw new Exception(String.Format("ERROR: {0} Unable to open PFM API.", stat));
            }

            using (pfmApi)
            {
                var create = new PfmMountCreateParams { mountSourceName = _storageFileName };
                create.mountFlags |= PfmMountFlag.forceUnbuffered | PfmMountFlag.unmountOnRelease;
                create.Init();
                create.mountFlags |= PfmMountFlag.forceUnbuffered | PfmMountFlag.unmountOnRelease;

                PfmMarshaller marshaller;

                stat = PfmStatic.MarshallerFactory(out marshaller);
                if (stat != 0)
                {
                    throw new Exception(String.Format("ERROR: {0} Unable to create marshaller.", stat));
                }

                using (marshaller)
                {
                    SafeFileHandle formWrt;
                    SafeFileHandle formRd;

                    // Two pipes link the mount and the marshaller: one end of each goes into the
                    // create parameters and the other ends (formWrt, formRd) go to Serve.
                    stat = PfmStatic.Win32_CreatePipe(out formWrt, out create.toFormatterWrite);
                    if (stat != 0)
                    {
                        throw new Exception(String.Format("ERROR: {0} Unable to create communication pipe.", stat));
                    }

                    stat = PfmStatic.Win32_CreatePipe(out create.fromFormatterRead, out formRd);
                    if (stat != 0)
                    {
                        throw new Exception(String.Format("ERROR: {0} Unable to create communication pipe.", stat));
                    }

                    stat = pfmApi.MountCreate(create, out _mount);
                    if (stat != 0)
                    {
                        throw new Exception(String.Format("ERROR: {0} Unable to create mount.", stat));
                    }

                    using (_mount)
                    {
                        _mount.GetChangeInstance();

                        // The ends given to the mount are closed here once MountCreate has used
                        // them; only formWrt and formRd stay open for Serve.
                        create.toFormatterWrite.Close();
                        create.fromFormatterRead.Close();

                        MountFolderAsDrive(_mount.GetMountPoint(), settingsProvider);

                        // Hiding is best effort: RunSafe swallows any failure, including a null
                        // parent for a root path.
                        RunSafe(() => HideMountFolder(_mount.GetMountPoint()));

                        var handler = new PfmFormatterOpsExcetionHandler(new PfmFormatterOpsLogger(virtualDrive));
                        marshaller.Serve(handler, 0, _clientName, formWrt, formRd);
                    }
                }
            }
        }

        private void MountFolderAsDrive(string folderName, ISettingsProvider settingsProvider)
        {
            // Polls every 10 ms until the mount folder appears, giving up after 501 failed checks,
            // about five seconds.
            var timeout = 0;
            while (!Directory.Exists(folderName))
            {
                if (timeout > 500)
                    throw new ApplicationException("Unable to create mount folder.");

                Thread.Sleep(10);
                timeout++;
            }

            _driveLetter = SubstDriveInteratively(folderName, settingsProvider);
        }

        /// <summary>
        /// Accepts only a single letter A–Z in either case: "d" gives 'D', while "DE", "1" or an
        /// empty value give null, so the first available letter is used instead.
        /// </summary>
        private char? GetPreferableLetter(ISettingsProvider settingsProvider)
        {
            if (settingsProvider == null)
                return null;

            var letter = settingsProvider.GetSettingValue(DefaultSettingsFeatures.PilotStorageDriveLetter);
            if (string.IsNullOrEmpty(letter) || letter.Length > 1)
                return null;

            var ch = letter.ToUpperInvariant()[0];
            if (ch < 'A' || ch > 'Z')
                return null;

            return ch;
        }

        private char SubstDriveInteratively(string folderName, ISettingsProvider settingsProvider)
        {
            var availableDrives = VirtualDriveTools.GetAllAvailableDriveLetters();
            var preferable = GetPreferableLetter(settingsProvider);
            // The preferred letter is moved to the front only when it is currently free; otherwise
            // the normal order of available letters is kept.
            if (preferable != null && availableDrives.Contains(preferable.Value))
            {
                availableDrives.Remove(preferable.Value);
                availableDrives.Insert(0, preferable.Value);
            }

            foreach (var letter in availableDrives)
            {
                try
                {
                    SubstCmd.Mount(letter, folderName);
                    return letter;
                }
                catch
                {
                    //we can get exception, because mount point can not be unmount by user, because it opened in shell extension
                    //avalon dock is very buggy -and can not be unmounted this way
                    //we also dont want to wait until main window closed and our handle released
                    //so we save old file named, and create new with new letter
                    var currentAvailableDrives = VirtualDriveTools.GetAllAvailableDriveLetters();
                    // If the letter is still free, the failure was not a race for that letter, so
                    // it is rethrown. If another process took it in the meantime, the loop moves
                    // on to the next letter.
                    if (currentAvailableDrives.Contains(letter))
                    {
                        throw;
                    }
                }
            }
            throw new DriveNotFoundException("No drives available!");
        }

        private void HideMountFolder(string folderName)
        {
            // Hides the parent of the mount point, not the mount point itself. For C:\Volumes\X
            // the parent C:\Volumes is hidden; for C:\X the parent is the drive root,
            // GetDirectoryName returns null and nothing is changed.
            var rootFullName = Directory.GetParent(folderName);
            if (string.IsNullOrEmpty(rootFullName.FullName))
                return;
            // check getting directory name will produce empty string. if it's empty, return
            if (string.IsNullOrEmpty(Path.GetDirectoryName(rootFullName.FullName)))
                return;

            // if root is already deleted, return
            if (!Directory.Exists(rootFullName.FullName))
                return;

            // SetAttributes replaces the attribute set, so Hidden becomes the only attribute left
            // on the folder.
            File.SetAttributes(rootFullName.FullName, FileAttributes.Hidden);
        }

        private void RemoveOldMountPoints(string mountFolder)
        {
            // Looks in the Volumes folder on the system drive's root, e.g. C:\Volumes.
            var volumesPath = Path.Combine(Path.GetPathRoot(Environment.SystemDirectory), "Volumes");
            if (!Directory.Exists(volumesPath))
                return;

            foreach (var directory in Directory.GetDirectories(volumesPath))
            {
                // The match is a substring test on the full path, so any folder whose path
                // contains the mount folder name is deleted recursively, together with its
                // contents.
                if (directory.Contains(mountFolder))
                    Directory.Delete(directory, true);
            }
        }

        /// <summary>
        /// Swallows every exception the action throws, not only missing-folder errors.
        /// </summary>
        private void RunSafe(Action action)
        {
            try
            {
                action();
            }
            catch
            {
                //ignore if folder not found
            }
        }
    }
}
