/*
 * Mounts a virtual drive through the Pfm library and maps the mount folder to a drive letter with
 * subst. Mount retries InitPfm, and each attempt runs in order: clear leftover mount folders,
 * check the installation, create the API, marshaller, two pipes and the mount, map a drive letter,
 * then call ServeDispatch to route operations to the virtual drive. The _mountedEvent links both
 * sides: InitPfm sets it just before ServeDispatch, and Unmount waits on it before removing the
 * drive letter and unmounting. _mountDisposed tells Unmount whether the mount has already left its
 * using block.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Principal;
using System.Threading;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem.ShellServer;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.VirtualFileSystem.Pfm
{
    public class PfmMounter : IPfmMounter
    {
        /// <summary>
        /// Success code shared by the Pfm calls. Any other value from them is turned into an
        /// exception.
        /// </summary>
        private const int NoError = 0;
        /// <summary>
        /// InstallCheck codes mapped to PfmIsOutdatedException and PfmIsNotInstalledException. Any
        /// other code passes the check.
        /// </summary>
        private const int InstallCheckOutdated = 2;
        private const int InstallCheckNotInstalled = 3;
        /// <summary>
        /// OR-ed into the flags of every mount created.
        /// </summary>
        private const int MountFlags = 0xA000C;

        /// <summary>
        /// Null until subst maps the mount folder, and cleared again by Unmount.
        /// </summary>
        private char? _driveLetter;
        /// <summary>
        /// Starts unset and is reset by Mount. Unmount waits on it, so it does not tear down a
        /// mount that is still being set up.
        /// </summary>
        private readonly ManualResetEvent _mountedEvent = new ManualResetEvent(false);
        private readonly string _clientName;
        /// <summary>
        /// Mount source name: a fresh GUID folder under the local storage directory, joined with
        /// the mount folder name.
        /// </summary>
        private string _storageFileName;
        private global::Pfm.Mount _mount;
        /// <summary>
        /// Set once ServeDispatch has returned, just before the using block disposes _mount.
        /// </summary>
        private bool _mountDisposed;

        public PfmMounter(string clientName)
        {
            _clientName = clientName;
        }

        public char? DriveLetter => _driveLetter;

        /// <summary>
        /// Tries InitPfm up to three times with 50 ms pauses, and the first success ends the loop.
        /// On the third failure the last exception is wrapped in TargetInvocationException, so
        /// callers must look at the inner exception. Each try creates a new GUID storage folder.
        /// </summary>
        public void Mount(IVirtualDrive virtualDrive, ISettingsProvider settingsProvider, string localCachePath)
        {
            const int MaxCountTries = 3;
            int countTries = 0;

            // Reset before any try, so Unmount waits for this mount and not an earlier one.
            _mountedEvent.Reset();

            while (true)
            {
                countTries++;
                try
                {
                    InitPfm(virtualDrive, settingsProvider, localCachePath);
                    break;
                }
                catch (Exception exception)
                {
                    if (countTries >= MaxCountTries)
                        throw new System.Reflection.TargetInvocationException(exception);
                    Thread.Sleep(50);
                }
            }
        }
        /// <summary>
        /// Waits up to 30 seconds for the mounted event and throws InvalidOperationException if it
        /// never comes, for example when every try failed. Then it closes Explorer windows on the
        /// drive, removes the subst mapping while ignoring errors, and unmounts unless serving has
        /// already ended.
        /// </summary>
        public void Unmount()
        {
            if (!_mountedEvent.WaitOne(TimeSpan.FromSeconds(30)))
                throw new InvalidOperationException("Unable to wait for virtual drive to be mounted");

            if (DriveLetter != null)
            {
                // DriveInfo turns a letter such as 'K' into the root name "K:\", which is what
                // Explorer.Close receives.
                DriveInfo driveInfo = new DriveInfo(DriveLetter.Value.ToString(CultureInfo.InvariantCulture));
                Explorer.Close(driveInfo.Name);

                SubstCmd.UnmountSafely(DriveLetter.Value);
                _driveLetter = null;
            }

            if (_mount != null && !_mountDisposed)
            {
                _mount.Unmount(1);
            }
        }

        private void InitPfm(IVirtualDrive virtualDrive, ISettingsProvider settingsProvider, string localCachePath)
        {
            // A new GUID folder per call, so retries never share a storage root.
            string root = Path.Combine(SpecialDirectoryProvider.GetLocalStorageDirectory(localCachePath), Guid.NewGuid().ToString());
            Directory.CreateDirectory(root);

            string userUniqueName = WindowsIdentity.GetCurrent().Name;
            // Client name, drive label and the current Windows account name (invalid file name
            // characters removed). RemoveOldMountPoints matches folders against this string.
            string mountFolder = _clientName + VirtualDriveLabel.Value + userUniqueName.RemoveInvalidFileNameCharacters();

            bool oldMountedPointSuccessfullyCleared = false;
            // RunSafe discards any exception, leaving the flag false. That turns a failed cleanup
            // into MountingPointsClearException, which makes Mount retry.
            RunSafe(() => oldMountedPointSuccessfullyCleared = RemoveOldMountPoints(mountFolder));
            if (!oldMountedPointSuccessfullyCleared)
                throw new MountingPointsClearException();

            _storageFileName = Path.Combine(root, mountFolder);

            int result = global::Pfm.InstallCheck();
            if (result == InstallCheckOutdated)
                throw new PfmIsOutdatedException();
            if (result == InstallCheckNotInstalled)
                throw new PfmIsNotInstalledException();

            global::Pfm.Api api = null;
            result = global::Pfm.ApiFactory(ref api);
            if (result != NoError)
            {
                throw new Exception(string.Format("ERROR: {0} Unable to open PFM API.", result));
            }
            // The API, marshaller and mount are each disposed when this attempt returns or throws.
            using (api)
            {
                global::Pfm.MarshallerServeParams marshallerServeParams = new global::Pfm.MarshallerServeParams()
                {
                    formatterName = ShellClientConstants.GetDriveId(_clientName)
                };

                global::Pfm.MountCreateParams mountCreateParams = new global::Pfm.MountCreateParams()
                {
                    mountSourceName = _storageFileName
                };
                // OR-ed, so flags already set in the params object are kept.
                mountCreateParams.mountFlags |= MountFlags;

                global::Pfm.Marshaller marshaller = null;
                result = global::Pfm.MarshallerFactory(ref marshaller);
                if (result != NoError)
                {
                    throw new Exception(string.Format("ERROR: {0} Unable to create marshaller.", result));
                }

                marshaller.SetTrace(SpecialDirectoryProvider.ProductName);
                using (marshaller)
                {
                    // The two pipes are crossed: the mount writes into the marshaller's read end
                    // of the first, and reads from the marshaller's write end of the second.
                    result = global::Pfm.SystemCreatePipe(
                        ref marshallerServeParams.toFormatterRead,
                        ref mountCreateParams.toFormatterWrite);
                    if (result != NoError)
                    {
                        throw new Exception(string.Format("ERROR: {0} Unable to create communication pipe.", result));
                    }

                    result = global::Pfm.SystemCreatePipe(
                        ref mountCreateParams.fromFormatterRead,
                        ref marshallerServeParams.fromFormatterWrite);
                    if (result != NoError)
                    {
                        throw new Exception(string.Format("ERROR: {0} Unable to create communication pipe.", result));
                    }

                    result = api.MountCreate(mountCreateParams, ref _mount);
                    if (result != NoError)
                    {
                        throw new Exception(string.Format("ERROR: {0} Unable to create mount.", result));
                    }

                    using (_mount)
                    {
                        _mount.GetChangeInstance();
                       
                        // The mount-side pipe ends are closed here once the mount exists. The
                        // marshaller-side ends stay open until ServeDispatch returns.
                        global::Pfm.SystemCloseFd(mountCreateParams.toFormatterWrite);
                        global::Pfm.SystemCloseFd(mountCreateParams.fromFormatterRead);
                        
                        // Throws if the mount folder never appears or no drive letter can be
                        // mapped, which abandons this attempt.
                        MountFolderAsDrive(_mount.GetMountPoint(), settingsProvider);

                        // Hiding the parent folder is optional, so its failure is ignored.
                        RunSafe(() => HideMountFolder(_mount.GetMountPoint()));

                        // The marshaller dispatches to PfmFormatterOpsExceptionHandler. That
                        // handler wraps the drive, or wraps the logging wrapper around the drive
                        // when CommandLineArgs.LogVirtualDrive is set.
                        if (CommandLineArgs.LogVirtualDrive)
                        {
                            virtualDrive = new PfmFormatterOpsLogger(virtualDrive);
                        }
                        marshallerServeParams.dispatch = new PfmFormatterOpsExceptionHandler(virtualDrive);

                        // Set only after the drive letter is mapped, so Unmount then sees
                        // DriveLetter.
                        _mountedEvent.Set();
                        marshaller.ServeDispatch(marshallerServeParams);

                        global::Pfm.SystemCloseFd(marshallerServeParams.toFormatterRead);
                        global::Pfm.SystemCloseFd(marshallerServeParams.fromFormatterWrite);
                        _mountDisposed = true;
                    }
                }
            }
        }

        /// <summary>
        /// Polls every 10 ms and throws ApplicationException after 501 waits (about 5 seconds).
        /// After that it stores the letter subst accepted.
        /// </summary>
        private void MountFolderAsDrive(string folderName, ISettingsProvider settingsProvider)
        {
            int count = 0;
            while (!Directory.Exists(folderName))
            {
                if (count > 500)
                {
                    throw new ApplicationException("Unable to create mount folder.");
                }
                Thread.Sleep(10);
                count++;
            }

            _driveLetter = SubstDriveInteractively(folderName, settingsProvider);
        }

        /// <summary>
        /// Tries letters in the order GetDriveLettersToMount yields them and returns the first one
        /// subst accepts. On failure it rethrows only if the letter is still listed as available. A
        /// letter taken in the meantime is skipped. If all letters are skipped, it throws
        /// DriveNotFoundException.
        /// </summary>
        private char SubstDriveInteractively(string folderName, ISettingsProvider settingsProvider)
        {
            foreach (char letter in VirtualDriveTools.GetDriveLettersToMount(settingsProvider))
            {
                try
                {
                    SubstCmd.Mount(letter, folderName);
                    return letter;
                }
                catch
                {
                    var letters = VirtualDriveTools.GetAllAvailableDriveLetters();
                    if (letters.Contains(letter))
                        throw;
                }
            }

            throw new DriveNotFoundException("No drives available!");
        }

        /// <summary>
        /// Hides the parent of the mount point. It returns early when that parent is a root,
        /// because Path.GetDirectoryName("C:\") is null, so a drive root is never hidden.
        /// </summary>
        private void HideMountFolder(string folderName)
        {
            var parent = Directory.GetParent(folderName);
            if (string.IsNullOrEmpty(parent.FullName))
            {
                return;
            }
            if (string.IsNullOrEmpty(Path.GetDirectoryName(parent.FullName)))
            {
                return; 
            }
            if (Directory.Exists(parent.FullName))
            {
                File.SetAttributes(parent.FullName, FileAttributes.Hidden);
            }
        }

        /// <summary>
        /// The Volumes folder at the root of the system drive, e.g. C:\Volumes when the system
        /// directory is C:\Windows\System32.
        /// </summary>
        public static string MountPointsFolder => Path.Combine(Path.GetPathRoot(Environment.SystemDirectory), "Volumes");

        /// <summary>
        /// Renames each folder under MountPointsFolder whose full path contains mountFolder to a
        /// new GUID name, so it no longer matches. Returns true when the folder does not exist. A
        /// failing move throws, and RunSafe turns that into false.
        /// </summary>
        private bool RemoveOldMountPoints(string mountFolder)
        {
            if (!Directory.Exists(MountPointsFolder))
                return true;

            foreach (var directory in Directory.GetDirectories(MountPointsFolder))
            {
                if (directory.Contains(mountFolder))
                {
                    Directory.Move(directory, Path.Combine(MountPointsFolder, Guid.NewGuid().ToString()));
                }
            }

            return true;
        }
        /// <summary>
        /// Runs the action and discards any exception it throws.
        /// </summary>
        private void RunSafe(Action action)
        {
            try
            {
                action.Invoke();
            }
            catch
            {
            }
        }

        public void Dispose()
        {
            _mount?.Dispose();
            _mountedEvent?.Dispose();
        }
    }
}
