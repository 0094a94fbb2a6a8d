/*
 * Extension methods that pick project files by file name. FileExtensionHelper tells thumbnails
 * apart, and the body-file selectors leave thumbnails out.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    public static class ProjectFileSelector
    {
        /// <summary>
        /// Gives the first file that is not a thumbnail, or null when there is none.
        /// </summary>
        public static INFile GetProjectBodyFile(this IEnumerable<INFile> source)
        {
            return source.FirstOrDefault(x => !IsThumbnailFile(x));
        }

        public static INFile GetProjectThumbnailFile(this IEnumerable<INFile> source)
        {
            return source.FirstOrDefault(IsThumbnailFile);
        }

        public static IEnumerable<INFile> GetOnlyProjectBodyFiles(this IEnumerable<INFile> source)
        {
            // Besides thumbnails, this also drops files with a system extension and names with no
            // extension, while GetProjectBodyFile can still return such a file.
            return source.Where(x => !IsThumbnailFile(x) && !IsSystemFile(x));
        }

        private static bool IsThumbnailFile(INFile file)
        {
            return FileExtensionHelper.IsThumbnailAlike(file.Name);
        }

        private static bool IsSystemFile(INFile file)
        {
            return FileExtensionHelper.IsFileWithSysExt(file.Name) || string.IsNullOrEmpty(System.IO.Path.GetExtension(file.Name));
        }
    }
}
