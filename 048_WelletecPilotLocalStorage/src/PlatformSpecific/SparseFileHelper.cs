/*
 * Marks an open file as sparse on Windows by sending the FsctlSetSparse control code to its handle
 * through DeviceIoControl from Kernel32; on any other platform the call does nothing. MakeSparse
 * is the single entry point: it checks the platform and only then calls the private wrapper, which
 * supplies the native call's arguments. The three nested enums name native numeric values, and of
 * these the shown code passes only EIoControlCode.FsctlSetSparse. A sparse file lets the file
 * system leave ranges of zeros unallocated.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace Welletec.Pilot.LocalStorage.PlatformSpecific
{
    internal class SparseFileHelper
    {
        /// <summary>
        /// Takes an already open FileStream and changes only its file-system attribute, not its
        /// contents. The caller keeps ownership of the stream and its handle.
        /// </summary>
        public static void MakeSparse(FileStream stream)
        {
            // The platform check comes first because the Kernel32 import exists only on Windows.
            // Non-Windows callers therefore get an unchanged file and no error.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return;
            }

            WinApiSetSparseFile(stream);
        }

        /// <summary>
        /// Builds the DeviceIoControl call for FsctlSetSparse. Both buffers are IntPtr.Zero with
        /// size 0, because setting the sparse flag takes no input and returns no output; with no
        /// input buffer the control code turns the flag on.
        /// </summary>
        private static void WinApiSetSparseFile(FileStream fileStream)
        {
            // bytesReturned and the overlapped structure exist to satisfy the ref parameters of
            // the import. The zero-initialized NativeOverlapped is passed by reference, so a real
            // variable is needed.
            var bytesReturned = 0;
            var nativeOverlapped = new NativeOverlapped();
            // The handle comes from the stream's SafeFileHandle, so the stream must still be open
            // when this runs.
            DeviceIoControl(
                fileStream.SafeFileHandle,
                EIoControlCode.FsctlSetSparse,
                IntPtr.Zero,
                0,
                IntPtr.Zero,
                0,
                ref bytesReturned,
                ref nativeOverlapped);
        }

        /// <summary>
        /// SetLastError = true lets Marshal.GetLastWin32Error read the Win32 error code after a
        /// failed call. CharSet has no effect here because the signature carries no strings. The
        /// control code is declared as the uint-backed EIoControlCode, so it marshals as a 32-bit
        /// value.
        /// </summary>
        [DllImport("Kernel32.dll",
            CharSet = CharSet.Auto,
            SetLastError = true)]
        private static extern bool DeviceIoControl(
            SafeFileHandle hDevice,
            EIoControlCode dwIoControlCode,
            IntPtr inBuffer,
            int nInBufferSize,
            IntPtr outBuffer,
            int nOutBufferSize,
            ref int pBytesReturned,
            [In] ref NativeOverlapped lpOverlapped);

        /// <summary>
        /// Names Windows device-type values, numbered consecutively from 1.
        /// </summary>
        [Flags]
        private enum EFileDevice : uint
        {
            Beep = 0x00000001,
            CdRom = 0x00000002,
            CdRomFileSytem = 0x00000003,
            Controller = 0x00000004,
            Datalink = 0x00000005,
            Dfs = 0x00000006,
            Disk = 0x00000007,
            DiskFileSystem = 0x00000008,
            FileSystem = 0x00000009,
            InPortPort = 0x0000000a,
            Keyboard = 0x0000000b,
            Mailslot = 0x0000000c,
            MidiIn = 0x0000000d,
            MidiOut = 0x0000000e,
            Mouse = 0x0000000f,
            MultiUncProvider = 0x00000010,
            NamedPipe = 0x00000011,
            Network = 0x00000012,
            NetworkBrowser = 0x00000013,
            NetworkFileSystem = 0x00000014,
            Null = 0x00000015,
            ParellelPort = 0x00000016,
            PhysicalNetcard = 0x00000017,
            Printer = 0x00000018,
            Scanner = 0x00000019,
            SerialMousePort = 0x0000001a,
            SerialPort = 0x0000001b,
            Screen = 0x0000001c,
            Sound = 0x0000001d,
            Streams = 0x0000001e,
            Tape = 0x0000001f,
            TapeFileSystem = 0x00000020,
            Transport = 0x00000021,
            Unknown = 0x00000022,
            Video = 0x00000023,
            VirtualDisk = 0x00000024,
            WaveIn = 0x00000025,
            WaveOut = 0x00000026,
            Port8042 = 0x00000027,
            NetworkRedirector = 0x00000028,
            Battery = 0x00000029,
            BusExtender = 0x0000002a,
            Modem = 0x0000002b,
            Vdm = 0x0000002c,
            MassStorage = 0x0000002d,
            Smb = 0x0000002e,
            Ks = 0x0000002f,
            Changer = 0x00000030,
            Smartcard = 0x00000031,
            Acpi = 0x00000032,
            Dvd = 0x00000033,
            FullscreenVideo = 0x00000034,
            DfsFileSystem = 0x00000035,
            DfsVolume = 0x00000036,
            Serenum = 0x00000037,
            Termsrv = 0x00000038,
            Ksec = 0x00000039
        }

        /// <summary>
        /// Names numeric I/O control codes grouped by prefix: storage, disk, changer, file-system
        /// (Fsctl) and video codes. The StorageBase, DiskBase and ChangerBase entries hold small
        /// base values rather than full codes.
        /// </summary>
        [Flags]
        private enum EIoControlCode : uint
        {
            StorageBase = 45,
            StorageCheckVerify = 2967552,
            StorageCheckVerify2 = 2951168,
            StorageMediaRemoval = 2967556,
            StorageEjectMedia = 2967560,
            StorageLoadMedia = 2967564,
            StorageLoadMedia2 = 2951180,
            StorageReserve = 2967568,
            StorageRelease = 2967572,
            StorageFindNewDevices = 2967576,
            StorageEjectionControl = 2951488,
            StorageMcnControl = 2951492,
            StorageGetMediaTypes = 2952192,
            StorageGetMediaTypesEx = 2952196,
            StorageResetBus = 2969600,
            StorageResetDevice = 2969604,
            StorageGetDeviceNumber = 2953344,
            StoragePredictFailure = 2953472,
            StorageObsoleteResetBus = 3002368,
            StorageObsoleteResetDevice = 3002372,
            DiskBase = 7,
            DiskGetDriveGeometry = 458752,
            DiskGetPartitionInfo = 475140,
            DiskSetPartitionInfo = 507912,
            DiskGetDriveLayout = 475148,
            DiskSetDriveLayout = 507920,
            DiskVerify = 458772,
            DiskFormatTracks = 507928,
            DiskReassignBlocks = 507932,
            DiskPerformance = 458784,
            DiskIsWritable = 458788,
            DiskLogging = 458792,
            DiskFormatTracksEx = 507948,
            DiskHistogramStructure = 458800,
            DiskHistogramData = 458804,
            DiskHistogramReset = 458808,
            DiskRequestStructure = 458812,
            DiskRequestData = 458816,
            DiskControllerNumber = 458820,
            DiskSmartGetVersion = 475264,
            DiskSmartSendDriveCommand = 508036,
            DiskSmartRcvDriveData = 508040,
            DiskUpdateDriveSize = 508104,
            DiskGrowPartition = 508112,
            DiskGetCacheInformation = 475348,
            DiskSetCacheInformation = 508120,
            DiskDeleteDriveLayout = 508160,
            DiskFormatDrive = 508876,
            DiskSenseDevice = 459744,
            DiskCheckVerify = 477184,
            DiskMediaRemoval = 477188,
            DiskEjectMedia = 477192,
            DiskLoadMedia = 477196,
            DiskReserve = 477200,
            DiskRelease = 477204,
            DiskFindNewDevices = 477208,
            DiskGetMediaTypes = 461824,
            ChangerBase = 48,
            ChangerGetParameters = 3162112,
            ChangerGetStatus = 3162116,
            ChangerGetProductData = 3162120,
            ChangerSetAccess = 3194896,
            ChangerGetElementStatus = 3194900,
            ChangerInitializeElementStatus = 3162136,
            ChangerSetPosition = 3162140,
            ChangerExchangeMedium = 3162144,
            ChangerMoveMedium = 3162148,
            ChangerReinitializeTarget = 3162152,
            ChangerQueryVolumeTags = 3194924,
            FsctlRequestOplockLevel1 = 589824,
            FsctlRequestOplockLevel2 = 589828,
            FsctlRequestBatchOplock = 589832,
            FsctlOplockBreakAcknowledge = 589836,
            FsctlOpBatchAckClosePending = 589840,
            FsctlOplockBreakNotify = 589844,
            FsctlLockVolume = 589848,
            FsctlUnlockVolume = 589852,
            FsctlDismountVolume = 589856,
            FsctlIsVolumeMounted = 589864,
            FsctlIsPathnameValid = 589868,
            FsctlMarkVolumeDirty = 589872,
            FsctlQueryRetrievalPointers = 589883,
            FsctlGetCompression = 589884,
            FsctlSetCompression = 639040,
            FsctlMarkAsSystemHive = 589903,
            FsctlOplockBreakAckNo2 = 589904,
            FsctlInvalidateVolumes = 589908,
            FsctlQueryFatBpb = 589912,
            FsctlRequestFilterOplock = 589916,
            FsctlFileSystemGetStatistics = 589920,
            FsctlGetNtfsVolumeData = 589924,
            FsctlGetNtfsFileRecord = 589928,
            FsctlGetVolumeBitmap = 589935,
            FsctlGetRetrievalPointers = 589939,
            FsctlMoveFile = 589940,
            FsctlIsVolumeDirty = 589944,
            FsctlGetHfsInformation = 589948,
            FsctlAllowExtendedDasdIo = 589955,
            FsctlReadPropertyData = 589959,
            FsctlWritePropertyData = 589963,
            FsctlFindFilesBySid = 589967,
            FsctlDumpPropertyData = 589975,
            FsctlSetObjectId = 589976,
            FsctlGetObjectId = 589980,
            FsctlDeleteObjectId = 589984,
            FsctlSetReparsePoint = 589988,
            FsctlGetReparsePoint = 589992,
            FsctlDeleteReparsePoint = 589996,
            FsctlEnumUsnData = 590003,
            FsctlSecurityIdCheck = 606391,
            FsctlReadUsnJournal = 590011,
            FsctlSetObjectIdExtended = 590012,
            FsctlCreateOrGetObjectId = 590016,
            /// <summary>
            /// This is the one value that WinApiSetSparseFile sends.
            /// </summary>
            FsctlSetSparse = 590020,
            FsctlSetZeroData = 622792,
            FsctlQueryAllocatedRanges = 606415,
            FsctlEnableUpgrade = 622800,
            FsctlSetEncryption = 590039,
            FsctlEncryptionFsctlIo = 590043,
            FsctlWriteRawEncrypted = 590047,
            FsctlReadRawEncrypted = 590051,
            FsctlCreateUsnJournal = 590055,
            FsctlReadFileUsnData = 590059,
            FsctlWriteUsnCloseRecord = 590063,
            FsctlExtendVolume = 590064,
            FsctlQueryUsnJournal = 590068,
            FsctlDeleteUsnJournal = 590072,
            FsctlSisCopyFile = 590080,
            FsctlSisLinkFiles = 639236,
            FsctlHsmMsg = 639240,
            FsctlNssControl = 622860,
            FsctlHsmData = 639251,
            FsctlRecallFile = 590103,
            FsctlNssRcontrol = 606488,
            VideoQuerySupportedBrightness = 2294932,
            VideoQueryDisplayBrightness = 2294936,
            VideoSetDisplayBrightness = 2294940
        }

        /// <summary>
        /// Names the four buffer transfer methods used with I/O control codes, numbered 0 to 3.
        /// </summary>
        [Flags]
        private enum EIoMethod : uint
        {
            Buffered = 0,
            InDirect = 1,
            OutDirect = 2,
            /// <summary>
            /// OutDirect (2) combined with InDirect (1) by bitwise OR gives 3.
            /// </summary>
            Neither = OutDirect | InDirect
        }
    }
}
