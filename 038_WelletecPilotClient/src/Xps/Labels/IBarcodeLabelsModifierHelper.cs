using System;
using System.IO;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Xps.Labels
{
    /// <summary>
    /// What the barcode and text label modifiers and the XPS import need to store label files: a
    /// modifier, the document link, the new files' document infos and a label description as a stream.
    /// </summary>
    public interface IBarcodeLabelsModifierHelper
    {
        IModifier GetNewModifier(IProjectionsRepository repo);
        string GetDocumentLink(Guid id, long versionTime);
        IDocumentInfo CreateDocumentInfoForNewFile(string fileName, Stream stream);
        IDocumentInfo CreateDocumentInfo(string fileName, Stream stream, INFile file);
        Stream GetStreamFromDescription(string description);
    }
}
