/*
 * Reports how much disk space a file occupies, not its logical length. GetFileSizeOnDisk returns 0
 * for a missing file and otherwise picks a method by operating system. On Windows the file's
 * compressed size is rounded up to the volume's cluster size. On Linux the allocated block count
 * comes from a native stat call. Any other operating system gets a NotSupportedException.
 */
using System;
using System.Runtime.InteropServices;
using SystemIO = System.IO;

namespace Welletec.Pilot.LocalStorage.PlatformSpecific
{
    public class FileSizeHelper
    {
        /// <summary>
        /// Receives the native stat result. Only Blocks is read, and it follows eight 8-byte
        /// fields, so the order and sizes of the fields here decide where its value is taken from.
        /// </summary>
        private struct Stat64
        {
            private readonly long _unused1;
            private readonly long _unused2;
            private readonly long _unused3;
            private readonly long _unused4;
            private readonly long _unused5;
            private readonly long _unused6;
            private readonly long _unused7;
            private readonly long _unused8;

            /// <summary>
            /// Number of 512-byte units allocated to the file, as stat reports it.
            /// </summary>
            public readonly long Blocks;

            private readonly long _unused10;
            private readonly long _unused11;
            private readonly long _unused12;
            private readonly long _unused13;
            // The struct is as long as the kernel's (144 bytes on x86-64, 128 on arm64), so the
            // native call writes inside it.
            private readonly long _unused14;
            private readonly long _unused15;
            private readonly long _unused16;
            private readonly long _unused17;
            private readonly long _unused18;
        }

        #region Windows file size determination 

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern uint GetCompressedFileSizeW([In, MarshalAs(UnmanagedType.LPWStr)]
                                                  string lpFileName,
                                                  [Out, MarshalAs(UnmanagedType.U4)]
                                                  out uint lpFileSizeHigh);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern int GetDiskFreeSpaceW([In, MarshalAs(UnmanagedType.LPWStr)]
                                            string lpRootPathName,
                                            out uint lpSectorsPerCluster,
                                            out uint lpBytesPerSector,
                                            out uint lpNumberOfFreeClusters,
                                            out uint lpTotalNumberOfClusters);

        #endregion

        #region Linux file size determination

        [DllImport("libc.so.6")]
        static extern int __xstat(int version, string filePath, out Stat64 stat);

        #endregion

        public static long GetFileSizeOnDisk(string filePath)
        {
            if (!SystemIO.File.Exists(filePath))
            {
                return 0;
            }
            
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return GetFileSizeOnDiskWin(filePath);
            
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                return GetFileSizeOnDiskLinux(filePath);

            throw new NotSupportedException($"{RuntimeInformation.OSDescription} is not supported yet");
        }

        private static long GetFileSizeOnDiskWin(string file)
        {
            SystemIO.FileInfo info = new SystemIO.FileInfo(file);

            // Only sectors per cluster and bytes per sector are used. A zero return means failure,
            // and the Win32Exception then takes the last error.
            int result = GetDiskFreeSpaceW(info.Directory.Root.FullName, out uint sectorsPerCluster, out uint bytesPerSector, out uint unused, out uint unused2);
            if (result == 0) throw new System.ComponentModel.Win32Exception();

            uint clusterSize = sectorsPerCluster * bytesPerSector;
            uint hosize;
            // The size comes back split, with the low 32 bits returned and the high 32 bits
            // written to hosize. A low part of 0xFFFFFFFF is also a valid size, so it counts as
            // failure only when the last error is nonzero.
            uint losize = GetCompressedFileSizeW(file, out hosize);
            if (losize == 0xFFFFFFFF && Marshal.GetLastWin32Error() != 0)
                throw new System.ComponentModel.Win32Exception();
            long size;
            // Example: hosize 1 and losize 16 give 4294967312.
            size = (long)hosize << 32 | losize;
            // Rounds up to whole clusters. With 8 sectors of 512 bytes (clusterSize 4096), a
            // 5000-byte size gives (5000 + 4095) / 4096 * 4096 = 8192, and a zero size stays 0.
            return (size + clusterSize - 1) / clusterSize * clusterSize;
        }

        private static long GetFileSizeOnDiskLinux(string filePath)
        {
            // A return of -1 means the call failed, and the exception then carries only the path.
            var result = __xstat(0, filePath, out var stat);
            if (result == -1)
            {
                throw new InvalidOperationException($"__xstat {filePath}");
            }

            // Example: 9 blocks give 4608 bytes.
            return stat.Blocks * 512;
        }
    }
}
