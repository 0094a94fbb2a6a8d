// Stand-in for WinFsp's .NET API host (Fsp.FileSystemHost in winfsp-msil; the WinFsp driver is
// Windows only and served by no registry): the volume's parameters and Mount/Unmount. Mount finds
// no WinFsp driver here, so it mounts nothing and answers STATUS_DLL_NOT_FOUND.
using System;

namespace Fsp
{
    public class FileSystemHost : IDisposable
    {
        private readonly FileSystemBase _fileSystem;

        public FileSystemHost(FileSystemBase FileSystem)
        {
            _fileSystem = FileSystem ?? throw new ArgumentNullException(nameof(FileSystem));
        }

        public UInt16 SectorSize { get; set; }
        public UInt16 SectorsPerAllocationUnit { get; set; }
        public UInt16 MaxComponentLength { get; set; }
        public UInt32 FileInfoTimeout { get; set; }
        public Boolean CaseSensitiveSearch { get; set; }
        public Boolean CasePreservedNames { get; set; }
        public Boolean UnicodeOnDisk { get; set; }
        public Boolean PersistentAcls { get; set; }
        public String FileSystemName { get; set; }

        public Int32 Mount(String MountPoint, Byte[] SecurityDescriptor = null, Boolean Synchronized = false, UInt32 DebugLog = 0)
        {
            return FileSystemBase.STATUS_DLL_NOT_FOUND;
        }

        public void Unmount()
        {
        }

        public void Dispose()
        {
            Unmount();
        }
    }
}
