/*
 * Returns a view control for an object Guid and picks the displayed file from a snapshot.
 */
using System;

namespace Welletec.Pilot.SDK
{
    public interface IDocumentViewControlProvider
    {
        IFile GetDisplayedFile(IFilesSnapshot snapshot);
        IDocumentViewControl GetDocumentViewControl(Guid objectId);
    }
}
