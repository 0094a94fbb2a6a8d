/*
 * Maps an object id and a timestamp to a preview file at <temp>/<objectId>/<created.Ticks>.jpg. A
 * different timestamp therefore yields a different file name.
 */
using System;
using System.IO;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client.FullscreenView.PreviewLoader
{
    internal class XpsPreviewFileProvider : IXpsPreviewFileProvider
    {
        public bool IsPreviewExist(Guid objectId, DateTime created)
        {
            var objectPath = Path.Combine(SpecialDirectoryProvider.GetTempPath(), objectId.ToString());
            var fullPath = Path.Combine(objectPath, $"{created.Ticks}.jpg");

            return File.Exists(fullPath);
        }

        public string GetPreviewPathForObject(Guid objectId, DateTime created)
        {
            var objectPath = Path.Combine(SpecialDirectoryProvider.GetTempPath(), objectId.ToString());
            // Only this path getter creates the folder, so writers must take their path from here.
            // IsPreviewExist has no side effects.
            if (!Directory.Exists(objectPath))
                Directory.CreateDirectory(objectPath);

            return Path.Combine(objectPath, $"{created.Ticks}.jpg");
        }
    }
}
