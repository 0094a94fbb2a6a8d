/*
 * A file in the virtual file system. It exposes content as a stream, plus size, name, full path
 * and setters for visibility and timestamps. It can be deleted. It tracks a long handle value, set
 * by OpenHandle and cleared by CloseHandle.
 */
using System;
using System.IO;

namespace Welletec.Pilot.Client.ProjectFiles.VirtualFileSystem
{
    public interface IFileItem : IItem
    {
        Stream GetStream();

        long Size { get; }
        string Name { get; }
        string FullPath { get; }
        void SetIsHidden(bool value);
        void SetCreationTime(DateTime creation);
        void SetLastAccessTime(DateTime accessed);
        void SetLastWriteTime(DateTime modifed);
        void Delete();

        long Handle { get; }
        void OpenHandle(long id);
        void CloseHandle();
    }
}
