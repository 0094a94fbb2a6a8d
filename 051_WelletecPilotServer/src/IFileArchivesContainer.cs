/*
 * Read-only view of a group of archives: whether the group is empty, its writable archive and the
 * full list.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;

namespace Welletec.Pilot.Server
{
    public interface IFileArchivesContainer
    {
        bool IsEmpty { get; }
        IFileArchiveAsync Writable { get; }
        ReadOnlyCollection<IWritableFileArchive> Archives { get; }
    }
}
