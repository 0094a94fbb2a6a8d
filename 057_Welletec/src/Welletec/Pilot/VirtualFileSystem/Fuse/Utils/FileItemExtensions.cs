/*
 * Adds a Truncate helper that resizes a file item's content by setting the length of its stream.
 */
using Welletec.Pilot.VirtualFileSystem.ProjectItems;

namespace Welletec.Pilot.VirtualFileSystem.Fuse.Utils
{
    internal static class FileItemExtensions
    {
        public static void Truncate(this IFileItem fileItem, ulong length)
        {
            using (var stream = fileItem.GetStream())
            {
                // The using block disposes the stream even if this throws. A length above
                // long.MaxValue cannot survive the cast and ends in an exception rather than a
                // resize.
                stream.SetLength((long)length);
            }
        }
    }
}
