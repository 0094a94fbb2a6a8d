using System;
using System.IO;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Xps.Labels
{
    /// <summary>
    /// What the barcode label modifiers and the XPS import need besides the document: a modifier of
    /// the repository, the document's link for a version, and the label's description as a stream
    /// and as a file to attach (new, or keeping the times of the file it replaces).
    /// </summary>
    interface IBarcodeLabelsModifierHelper
    {
        IModifier GetNewModifier(IProjectionsRepository repo);

        string GetDocumentLink(Guid id, long versionTime);

        IDocumentInfo CreateDocumentInfoForNewFile(string fileName, Stream stream);

        IDocumentInfo CreateDocumentInfo(string fileName, Stream stream, INFile file);

        Stream GetStreamFromDescription(string description);
    }
}
