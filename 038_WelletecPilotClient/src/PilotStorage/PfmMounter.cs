/*
 * Mounts a PFM virtual drive backed by an IVirtualDrive, maps its mount folder to a free drive
 * letter with subst, and later tears both down. Mount blocks its caller: it retries InitPfm up to
 * three times, and a successful InitPfm runs ServeDispatch until the mount ends. Unmount must run
 * on another thread. It waits on _mountedEvent, which InitPfm sets just before serving, then
 * removes the drive letter and ends the mount. _mount, _driveLetter and _mountDisposed are shared
 * between these two threads.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using Welletec.Pilot.Client.PilotStorage.VirtualFileSystem;
using Welletec.Pilot.Client.PilotStorage.VirtualFileSystem.Pismo;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;
using static Pfm;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings.SettingsFeatures;

namespace Welletec.Pilot.Client.PilotStorage
{
    internal class PfmMounter : IPfmMounter, IDisposable
    {
        private const int PfmErrorSuccess = 0;
        private const int PfmInstallOutdated = 2;
        private const int PfmInstallNotInstalled = 3;
        private const int PfmMountCreateFlags = 655500;

        /// <summary>
        /// Null until subst succeeds in MountFolderAsDrive, and reset to null by Unmount.
        /// </summary>
        private char? _driveLetter;
        private readonly string _clientName;
        private string _storageFileName;
        private Mount _mount;
        /// <summary>
        /// Set once ServeDispatch returns, so Unmount does not ask an already finished mount to
        /// unmount.
        /// </summary>
        private bool _mountDisposed;
        /// <summary>
        /// Starts unsignalled and is reset by each Mount call. It is set only after the drive
        /// letter is assigned and just before serving starts.
        /// </summary>
        private readonly ManualResetEvent _mountedEvent = new ManualResetEvent(false);

        public PfmMounter(string clientName)
        {
            _clientName = clientName;
        }

        public char? DriveLetter => _driveLetter;

        /// <summary>
        /// Returns only when serving ends or the third failed attempt throws. A failure on attempt
        /// 1 or 2 sleeps 50 ms and retries, so a third failure surfaces as
        /// TargetInvocationException wrapping the last error.
        /// </summary>
        public void Mount(IVirtualDrive virtualDrive, ISettingsProvider settingsProvider, string localCachePath)
        {
            int tryCount = 0;
            _mountedEvent.Reset();
            _mountDisposed = false;
            while(true)
            {
                tryCount++;
                try
                {
                    InitPfm(virtualDrive, settingsProvider, localCachePath);
                }
                catch (Exception e)
                {
                    if (tryCount >= 3) 
                        throw new TargetInvocationException(e);

                    Thread.Sleep(50);
                    continue;
                }

                break;
            }
        }

        public void Unmount()
        {
            // Fails if the mount has not reached the serving stage within 30 seconds, for example
            // when Mount is still retrying.
            if (!_mountedEvent.WaitOne(TimeSpan.FromSeconds(30)))
            {
                throw new InvalidOperationException("Unable to wait for virtual drive to be mounted");
            }

            if (DriveLetter != null)
            {
                // The drive letter becomes a root name such as "D:\", which is passed to
                // Explorer.Close before the subst mapping is removed.
                var di = new System.IO.DriveInfo(DriveLetter.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                Explorer.Close(di.Name);

                SubstCmd.UnmountSafely(DriveLetter.Value);
                _driveLetter = null;
            }

            // Skipped when serving has already returned, because InitPfm's using block then
            // disposes the mount.
            if (_mount != null && !_mountDisposed)
                _mount.Unmount(1);
        }

        private void InitPfm(IVirtualDrive virtualDrive, ISettingsProvider settingsProvider, string localCachePath)
        {
            // Each attempt gets a fresh GUID-named subfolder, so retries never reuse a storage
            // directory.
            var storageDirectory = Path.Combine(SpecialDirectoryProvider.GetLocalStorageDirectory(localCachePath),
                Guid.NewGuid().ToString());

            if (!Directory.Exists(storageDirectory))
                Directory.CreateDirectory(storageDirectory);

            string user = WindowsIdentity.GetCurrent().Name;
            // The folder name joins the client name, the drive label and the sanitized current
            // Windows user name. RemoveOldMountPoints matches against it, and it also becomes the
            // mount source name.
            string mountFolder = _clientName + VirtualDriveLabel.Value + user.RemoveInvalidFileNameCharacters();
            var oldMountedPointSuccessfullyCleared = false;
            // RunSafe swallows any exception, so a throw leaves the flag false and the check below
            // raises MountingPointsClearException.
            RunSafe(() => oldMountedPointSuccessfullyCleared = RemoveOldMountPoints(mountFolder));
            if (!oldMountedPointSuccessfullyCleared)
            {
                throw new MountingPointsClearException();
            }
            _storageFileName = Path.Combine(storageDirectory, mountFolder);

            // Result 2 and result 3 abort. Any other nonzero value falls through and mounting
            // continues.
            int err = InstallCheck();
            if (err == PfmErrorSuccess)
                err = PfmErrorSuccess;
            else if (err == PfmInstallOutdated)
                throw new PfmIsOutdatedException();
            else if (err == PfmInstallNotInstalled)
                throw new PfmIsNotInstalledException();

            Api api;
            err = ApiFactory(out api);
            if (err != PfmErrorSuccess)
                throw new Exception($"ERROR: {err} Unable to open PFM API.");
            using (api)
            {
                // server params setup
                var serverParams = new MarshallerServeParams {formatterName = _clientName};

                // creator params setup
                var creatorParams = new MountCreateParams {mountSourceName = _storageFileName};
                creatorParams.mountFlags |= PfmMountCreateFlags;

                err = MarshallerFactory(out Marshaller mgr);
                if (err != PfmErrorSuccess)
                    throw new Exception($"ERROR: {err} Unable to create marshaller.");
                mgr.SetTrace(SpecialDirectoryProvider.ProductName);
                using (mgr)
                {
                    // pipe creation - used for communication between marshaller and formatter
                    err = SystemCreatePipe(out serverParams.toFormatterRead, out creatorParams.toFormatterWrite);
                    if (err != PfmErrorSuccess)
                        throw new Exception($"ERROR: {err} Unable to create communication pipe.");
                    err = SystemCreatePipe(out creatorParams.fromFormatterRead, out serverParams.fromFormatterWrite);
                    if (err != PfmErrorSuccess)
                        throw new Exception($"ERROR: {err} Unable to create communication pipe.");

                    // creator params filled
                    err = api.MountCreate(creatorParams, out _mount);
                    if (err != PfmErrorSuccess)
                        throw new Exception($"ERROR: {err} Unable to create mount.");
                    using (_mount)
                    {
                        _mount.GetChangeInstance();

                        // The creator-side pipe ends are closed once the mount has been created
                        // with them. The server-side ends stay open until serving finishes.
                        SystemCloseFd(creatorParams.toFormatterWrite);
                        SystemCloseFd(creatorParams.fromFormatterRead);

                        // This must succeed: a failure here propagates and counts as a failed
                        // Mount attempt. Hiding the parent folder runs under RunSafe and may fail
                        // silently.
                        MountFolderAsDrive(_mount.GetMountPoint(), settingsProvider);
                        RunSafe(() => HideMountFolder(_mount.GetMountPoint()));

                        // server params filled
                        if (CommandLineArgs.LogVirtualDrive)
                            virtualDrive = new PfmFormatterOpsLogger(virtualDrive);
                        serverParams.dispatch = new PfmFormatterOpsExceptionHandler(virtualDrive);

                        _mountedEvent.Set();

                        // Blocks for the whole lifetime of the mount and returns once it is
                        // unmounted.
                        mgr.ServeDispatch(serverParams);

                        SystemCloseFd(serverParams.toFormatterRead);
                        SystemCloseFd(serverParams.fromFormatterWrite);

                        _mountDisposed = true;
                    }
                }
            }
        }

        private void MountFolderAsDrive(string folderName, ISettingsProvider settingsProvider)
        {
            int counter = 0;
            // Polls every 10 ms. Counter values 0 through 500 each sleep, so the throw comes after
            // 501 waits, roughly 5 seconds.
            while (!Directory.Exists(folderName))
            {
                if (counter > 500)
                    throw new ApplicationException("Unable to create mount folder.");
                Thread.Sleep(10);
                counter++;
            }
            _driveLetter = SubstDriveInteratively(folderName, settingsProvider);
        }

        private char? GetPreferableLetter(ISettingsProvider settingsProvider)
        {
            if (settingsProvider == null)
                return null;

            // Only a single-letter setting counts. For example, "d" becomes 'D', while "DE", "1"
            // or an empty value yield null.
            var preferableLetter = settingsProvider.GetSettingValue(DefaultSettingsFeatures.PilotStorageDriveLetter).FirstNotNull();
            if (string.IsNullOrEmpty(preferableLetter) || preferableLetter.Length > 1)
                return null;

            var letter = char.ToUpperInvariant(preferableLetter[0]);
            if (letter < 'A' || letter > 'Z')
                return null;
            
            return letter;
        }

        private char SubstDriveInteratively(string folderName, ISettingsProvider settingsProvider)
        {
            var availableDriveLetters = VirtualDriveTools.GetAllAvailableDriveLetters();
            var preferableLetter = GetPreferableLetter(settingsProvider);
            // A preferred letter that is currently free is moved to the front of the list, so it
            // is tried first. Otherwise the list order is kept.
            if (preferableLetter != null && availableDriveLetters.Contains(preferableLetter.Value))
            {
                availableDriveLetters.Remove(preferableLetter.Value);
                availableDriveLetters.Insert(0, preferableLetter.Value);
            }

            foreach (var driveLetter in availableDriveLetters)
            {
                try
                {
                    SubstCmd.Mount(driveLetter, folderName);
                    return driveLetter;
                }
                catch
                {
                    // If the letter is still free after the failure, the error is real and is
                    // rethrown. If something took the letter in the meantime, the loop moves on to
                    // the next one.
                    if (VirtualDriveTools.GetAllAvailableDriveLetters().Contains(driveLetter))
                        throw;
                }
            }
            throw new DriveNotFoundException("No drives available!");
        }

        private void HideMountFolder(string folderName)
        {
            // Hides the parent of the mount point, not the mount point itself. Nothing is hidden
            // when the parent path is empty or is a drive root, where GetDirectoryName returns
            // null.
            var folder = Directory.GetParent(folderName);
            if (string.IsNullOrEmpty(folder.FullName))
                return;
            if (string.IsNullOrEmpty(Path.GetDirectoryName(folder.FullName)))
                return;
            if (Directory.Exists(folder.FullName))
                File.SetAttributes(folder.FullName, FileAttributes.Hidden);
        }

        /// <summary>
        /// The Volumes folder at the system drive root, for example C:\Volumes when the system
        /// directory is C:\Windows\System32.
        /// </summary>
        public static string MountPointsFolder => Path.Combine(Path.GetPathRoot(Environment.SystemDirectory), "Volumes");
        private bool RemoveOldMountPoints(string mountFolder)
        {
            if (!Directory.Exists(MountPointsFolder))
                return true;

            // Any folder whose full path contains the mount folder name is renamed to a new GUID
            // under Volumes, which frees that name for the new mount. A failed move throws out of
            // this method.
            foreach (var folder in Directory.GetDirectories(MountPointsFolder))
            {
                if (!folder.Contains(mountFolder)) continue;

                Directory.Move(folder, Path.Combine(MountPointsFolder, Guid.NewGuid().ToString()));
            }
            return true;
        }

        /// <summary>
        /// Exceptions of any type are discarded, so callers learn of failure only through state the
        /// action set before throwing.
        /// </summary>
        private void RunSafe(Action action)
        {
            try
            {
                action();
            }
            catch
            {
                // так надо
            }
        }

        /// <summary>
        /// Disposes the mount even if InitPfm already disposed it through its using block.
        /// </summary>
        public void Dispose()
        {
            _mount?.Dispose();
            _mountedEvent?.Dispose();
        }
    }
}
