/*
 * Checks for and locates a preview per object, keyed by both object Guid and creation DateTime.
 */
using System;

namespace Welletec.Pilot.Client.FullscreenView.PreviewLoader
{
    public interface IXpsPreviewFileProvider
    {
        bool IsPreviewExist(Guid objectId, DateTime created);

        string GetPreviewPathForObject(Guid objectId, DateTime created);
    }
}
