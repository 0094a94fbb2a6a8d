/*
 * Internal contract that returns an IDocumentInfo thumbnail for a file identified by its Guid and
 * name.
 */
using System;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Client.PilotStorage.VirtualFileSystem
{
    internal interface IThumbnailProvider
    {
        IDocumentInfo GetThumbnail(Guid fileId, string fileName);
    }
}
