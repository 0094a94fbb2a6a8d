/*
 * Reports how much space a file takes on disk: the allocated size from GetCompressedFileSizeW,
 * which is smaller than the logical size for compressed or sparse files, rounded up to whole
 * clusters of the file's volume.
 */
using System.Runtime.InteropServices;

namespace Welletec.Pilot.LocalStorage.WinAPI
{
    internal class Kernel32
    {
        [DllImport("kernel32.dll", SetLastError = true, PreserveSig = true)]
        static extern uint GetCompressedFileSizeW(
            [In, MarshalAs(UnmanagedType.LPWStr)] string lpFileName, 
            [Out, MarshalAs(UnmanagedType.U4)] out uint lpFileSizeHigh);
       
        [DllImport("kernel32.dll", SetLastError = true, PreserveSig = true)]
        static extern int GetDiskFreeSpaceW([In, MarshalAs(UnmanagedType.LPWStr)] string lpRootPathName,
                                            out uint lpSectorsPerCluster, out uint lpBytesPerSector,
                                            out uint lpNumberOfFreeClusters, out uint lpTotalNumberOfClusters);
        public static long GetFileSizeOnDisk(string file)
        {
            var info = new System.IO.FileInfo(file);
            uint dummy, sectorsPerCluster, bytesPerSector;
            // Cluster geometry is read from the root of the file's volume; a zero return throws
            // with the last Win32 error.
            if (GetDiskFreeSpaceW(info.Directory.Root.FullName, out sectorsPerCluster, out bytesPerSector, out dummy, out dummy) == 0)
            {
                throw new System.ComponentModel.Win32Exception();
            }

            var clusterSize = sectorsPerCluster * bytesPerSector;
            uint hosize;
            var losize = GetCompressedFileSizeW(file, out hosize);
            // 0xFFFFFFFF is also a valid low word for large files, so it signals failure only when
            // GetLastWin32Error is nonzero.
            if (losize == 0xFFFFFFFF)
            {
                var error = Marshal.GetLastWin32Error();
                if (error != 0)
                {
                    throw new System.ComponentModel.Win32Exception(error);
                }
            }
            // Combines the high and low 32-bit halves into one 64-bit size.
            var size = (long) hosize << 32 | losize;
            // Rounds up to whole clusters. With 4096-byte clusters, 5000 bytes gives
            // (5000+4095)/4096 = 2 clusters, or 8192 bytes, and 0 bytes stays 0.
            return ((size + clusterSize - 1) / clusterSize) * clusterSize;
        }
    }
}
