// Stand-in for WinFsp's .NET API interop structures (Fsp.Interop.FileInfo and VolumeInfo in
// winfsp-msil; Windows only, served by no registry): what a file system fills in for the driver.
using System;

namespace Fsp.Interop
{
    public struct FileInfo
    {
        public UInt32 FileAttributes;
        public UInt64 AllocationSize;
        public UInt64 FileSize;
        public UInt64 CreationTime;
        public UInt64 LastAccessTime;
        public UInt64 LastWriteTime;
        public UInt64 ChangeTime;
    }

    public struct VolumeInfo
    {
        public UInt64 TotalSize;
        public UInt64 FreeSize;
        private String _volumeLabel;

        public void SetVolumeLabel(String VolumeLabel)
        {
            _volumeLabel = VolumeLabel;
        }
    }
}
