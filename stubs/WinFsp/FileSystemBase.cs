// Stand-in for WinFsp's .NET API file system base (Fsp.FileSystemBase in winfsp-msil; Windows
// only, served by no registry): the NTSTATUS codes and the operations the driver calls, each
// answering STATUS_INVALID_DEVICE_REQUEST until a file system overrides it. Nothing calls them here.
using System;
using Fsp.Interop;

namespace Fsp
{
    /// <summary>
    /// WinFsp's own class also has GetSecurity, SetSecurity, ReadDirectory and further operations,
    /// and a FileSystemHost mounts it and calls them; this stub keeps only the members below, and
    /// no host ever calls them.
    /// </summary>
    public abstract class FileSystemBase
    {
        public const Int32 STATUS_SUCCESS = 0;
        public const Int32 STATUS_END_OF_FILE = unchecked((Int32)0xC0000011);
        public const Int32 STATUS_ACCESS_DENIED = unchecked((Int32)0xC0000022);
        public const Int32 STATUS_OBJECT_NAME_NOT_FOUND = unchecked((Int32)0xC0000034);
        public const Int32 STATUS_OBJECT_NAME_COLLISION = unchecked((Int32)0xC0000035);
        public const Int32 STATUS_OBJECT_PATH_NOT_FOUND = unchecked((Int32)0xC000003A);
        public const Int32 STATUS_INVALID_DEVICE_REQUEST = unchecked((Int32)0xC0000010);
        public const Int32 STATUS_FILE_IS_A_DIRECTORY = unchecked((Int32)0xC00000BA);
        public const Int32 STATUS_DIRECTORY_NOT_EMPTY = unchecked((Int32)0xC0000101);
        public const Int32 STATUS_NOT_A_DIRECTORY = unchecked((Int32)0xC0000103);
        public const Int32 STATUS_DLL_NOT_FOUND = unchecked((Int32)0xC0000135);

        public const UInt32 CleanupDelete = 0x01;

        public virtual Int32 GetVolumeInfo(out VolumeInfo VolumeInfo)
        {
            VolumeInfo = default(VolumeInfo);
            return STATUS_INVALID_DEVICE_REQUEST;
        }

        public virtual Int32 GetSecurityByName(String FileName, out UInt32 FileAttributes, ref Byte[] SecurityDescriptor)
        {
            FileAttributes = 0;
            return STATUS_INVALID_DEVICE_REQUEST;
        }

        public virtual Int32 Create(String FileName, UInt32 CreateOptions, UInt32 GrantedAccess, UInt32 FileAttributes,
            Byte[] SecurityDescriptor, UInt64 AllocationSize, out Object FileNode, out Object FileDesc,
            out FileInfo FileInfo, out String NormalizedName)
        {
            FileNode = null;
            FileDesc = null;
            FileInfo = default(FileInfo);
            NormalizedName = null;
            return STATUS_INVALID_DEVICE_REQUEST;
        }

        public virtual Int32 Open(String FileName, UInt32 CreateOptions, UInt32 GrantedAccess, out Object FileNode,
            out Object FileDesc, out FileInfo FileInfo, out String NormalizedName)
        {
            FileNode = null;
            FileDesc = null;
            FileInfo = default(FileInfo);
            NormalizedName = null;
            return STATUS_INVALID_DEVICE_REQUEST;
        }

        public virtual Int32 Overwrite(Object FileNode, Object FileDesc, UInt32 FileAttributes, Boolean ReplaceFileAttributes,
            UInt64 AllocationSize, out FileInfo FileInfo)
        {
            FileInfo = default(FileInfo);
            return STATUS_INVALID_DEVICE_REQUEST;
        }

        public virtual void Cleanup(Object FileNode, Object FileDesc, String FileName, UInt32 Flags)
        {
        }

        public virtual void Close(Object FileNode, Object FileDesc)
        {
        }

        public virtual Int32 Read(Object FileNode, Object FileDesc, IntPtr Buffer, UInt64 Offset, UInt32 Length,
            out UInt32 BytesTransferred)
        {
            BytesTransferred = 0;
            return STATUS_INVALID_DEVICE_REQUEST;
        }

        public virtual Int32 Write(Object FileNode, Object FileDesc, IntPtr Buffer, UInt64 Offset, UInt32 Length,
            Boolean WriteToEndOfFile, Boolean ConstrainedIo, out UInt32 BytesTransferred, out FileInfo FileInfo)
        {
            BytesTransferred = 0;
            FileInfo = default(FileInfo);
            return STATUS_INVALID_DEVICE_REQUEST;
        }

        public virtual Int32 Flush(Object FileNode, Object FileDesc, out FileInfo FileInfo)
        {
            FileInfo = default(FileInfo);
            return STATUS_INVALID_DEVICE_REQUEST;
        }

        public virtual Int32 GetFileInfo(Object FileNode, Object FileDesc, out FileInfo FileInfo)
        {
            FileInfo = default(FileInfo);
            return STATUS_INVALID_DEVICE_REQUEST;
        }

        public virtual Int32 SetBasicInfo(Object FileNode, Object FileDesc, UInt32 FileAttributes, UInt64 CreationTime,
            UInt64 LastAccessTime, UInt64 LastWriteTime, UInt64 ChangeTime, out FileInfo FileInfo)
        {
            FileInfo = default(FileInfo);
            return STATUS_INVALID_DEVICE_REQUEST;
        }

        public virtual Int32 SetFileSize(Object FileNode, Object FileDesc, UInt64 NewSize, Boolean SetAllocationSize,
            out FileInfo FileInfo)
        {
            FileInfo = default(FileInfo);
            return STATUS_INVALID_DEVICE_REQUEST;
        }

        public virtual Int32 CanDelete(Object FileNode, Object FileDesc, String FileName)
        {
            return STATUS_INVALID_DEVICE_REQUEST;
        }

        public virtual Int32 Rename(Object FileNode, Object FileDesc, String FileName, String NewFileName, Boolean ReplaceIfExists)
        {
            return STATUS_INVALID_DEVICE_REQUEST;
        }

        public virtual Boolean ReadDirectoryEntry(Object FileNode, Object FileDesc, String Pattern, String Marker,
            ref Object Context, out String FileName, out FileInfo FileInfo)
        {
            FileName = null;
            FileInfo = default(FileInfo);
            return false;
        }
    }
}
