/*
 * Contract for a file in the virtual file system. It extends IItem with stream access, size,
 * naming, setters for timestamps and the hidden flag, deletion, and handle tracking.
 */
using System.IO;

namespace Welletec.Pilot.Client.PilotStorage.VirtualFileSystem
{
    public interface IFileItem : IItem
    {
        Stream GetStream();

        long Size { get; }

        string Name { get; }

        string FullPath { get; }

        void SetIsHidden(bool value);

        void SetCreationTime(System.DateTime creation);

        void SetLastAccessTime(System.DateTime accessed);

        void SetLastWriteTime(System.DateTime modifed);

        void Delete();

        long Handle { get; }

        long OpenSequence { get; }

        /// <summary>
        /// OpenHandle takes an id; Handle and OpenSequence expose that open state, and CloseHandle
        /// ends it.
        /// </summary>
        void OpenHandle(long id);

        void CloseHandle();

        int OpenAccess { get; }

        /// <summary>
        /// Takes an integer access level, the same type that OpenAccess reports.
        /// </summary>
        void DemandAccess(int accessLevel);
    }
}
