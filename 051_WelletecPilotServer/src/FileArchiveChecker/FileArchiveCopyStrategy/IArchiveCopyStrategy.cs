/*
 * Strategy for copying one file between two archives, where CanHandle decides whether this
 * strategy applies to a given pair.
 */
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.FileArchiveChecker.FileArchiveCopyStrategy;

public interface IArchiveCopyStrategy
{
    bool CanHandle(IFileArchiveAsync from, IFileArchiveAsync to);
    Task CopyAsync(Guid fileId, IFileArchiveAsync from, IFileArchiveAsync to);
}
