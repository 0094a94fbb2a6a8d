/*
 * Returns the first registered copy strategy that accepts the source and destination pair, or null
 * when none does.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Server.Core.FileArchive;

namespace Welletec.Pilot.Server.FileArchiveChecker.FileArchiveCopyStrategy
{
    internal static class ArchiveCopyStrategyRegistry
    {
        /// <summary>
        /// The two S3-to-S3 strategies split on whether the URLs differ, so their relative order
        /// does not change which one matches.
        /// </summary>
        private static readonly List<IArchiveCopyStrategy> Strategies =
            new List<IArchiveCopyStrategy>
            {
                new FileSystemToFileSystemStrategy(),
                new FileSystemToS3Strategy(),
                new S3ToFileSystemStrategy(),
                new S3ToDifferentS3Strategy(),
                new S3ToS3Strategy()
            };

        public static IArchiveCopyStrategy GetStrategy(IFileArchiveAsync from, IFileArchiveAsync to)
        {
            return Strategies.FirstOrDefault(s => s.CanHandle(from, to));
        }
    }
}
