/*
 * Event data naming the object a preview belongs to and the preview file path. The loader sets the
 * path to null on failure or cancellation.
 */
using System;

namespace Welletec.Pilot.Client.FullscreenView
{
    public class PreviewObjectArgs : EventArgs
    {
        public Guid ObjectId { get; }
        public string PreviewPath { get; }

        internal PreviewObjectArgs(Guid objectId, string previewPath)
        {
            ObjectId = objectId;
            PreviewPath = previewPath;
        }
    }
}
