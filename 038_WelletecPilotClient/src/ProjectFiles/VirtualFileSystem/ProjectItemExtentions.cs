using System;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;

namespace Welletec.Pilot.Client.ProjectFiles.VirtualFileSystem
{
    /// <summary>
    /// Extension helpers shared by project items; here only whole-file replacement.
    /// </summary>
    static class ProjectItemExtentions
    {
        public static void ReplaceFileWith(this IFileItem file, IFileItem source)
        {
            if (file == null)
            {
                throw new InvalidOperationException();
            }

            // Both streams are disposed on exit, so the source must not be in use elsewhere
            // through this same stream object.
            using (var sourceStream = source.GetStream())
            using (var stream = file.GetStream())
            {
                // Copies from the source's current position to the target's, appending over
                // existing bytes; the target is then cut off where the copied data ends.
                sourceStream.CopyTo(stream);
                stream.SetLength(stream.Position);
            }
        }
    }
}
