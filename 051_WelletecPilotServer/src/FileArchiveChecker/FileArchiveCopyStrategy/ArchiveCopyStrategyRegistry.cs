/*
 * Picks a copy strategy for a pair of archives by asking a fixed list, in order, which entry can
 * handle it; null comes back when none matches.
 */
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Server.FileArchiveChecker.FileArchiveCopyStrategy;

internal static class ArchiveCopyStrategyRegistry
{
    private static readonly List<IArchiveCopyStrategy> Strategies =
    [
        new FileSystemToFileSystemStrategy(),
        new FileSystemToS3Strategy(),
        new S3ToFileSystemStrategy(),
        new S3ToDifferentS3Strategy(),
        new S3ToS3Strategy(),
    ];

    public static IArchiveCopyStrategy GetStrategy(IFileArchiveAsync from, IFileArchiveAsync to)
    {
        return Strategies.FirstOrDefault(s => s.CanHandle(from, to));
    }
}
