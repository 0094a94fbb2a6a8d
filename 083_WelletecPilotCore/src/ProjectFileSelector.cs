/*
 * Extension methods that sort a project's files into body and thumbnail files by file name, using
 * the FileExtensionHelper checks.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core
{
    public static class ProjectFileSelector
    {
        public static INFile GetProjectBodyFile(this IEnumerable<INFile> source)
        {
            // Returns the first file whose name is not thumbnail-like, or null if the sequence is
            // empty or holds only thumbnails; system files can still be returned here.
            return source.FirstOrDefault(x => !IsThumbnailFile(x));
        }

        public static INFile GetProjectThumbnailFile(this IEnumerable<INFile> source)
        {
            return source.FirstOrDefault(IsThumbnailFile);
        }

        public static IEnumerable<INFile> GetOnlyProjectBodyFiles(this IEnumerable<INFile> source)
        {
            // Unlike GetProjectBodyFile, this also drops system files, including any file whose
            // name has no extension, such as "readme".
            return source.Where(x => !IsThumbnailFile(x) && !IsSystemFile(x));
        }

        private static bool IsThumbnailFile(INFile file)
        {
            return FileExtensionHelper.IsThumbnailAlike(file.Name);
        }

        private static bool IsSystemFile(INFile file)
        {
            // A name ending in a dot also gives an empty extension, so it counts as a system file.
            return FileExtensionHelper.IsFileWithSysExt(file.Name) || string.IsNullOrEmpty(Path.GetExtension(file.Name));
        }
    }
}
