using System;
using System.IO;
using Welletec.Pilot.Client.Barcode;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.Client.Xps.Labels
{
    class BarcodeLabelModifierHelper: IBarcodeLabelsModifierHelper
    {
        public IModifier GetNewModifier(IProjectionsRepository repo)
        {
            // Conflicting concurrent changes abort the modifier rather than being merged.
            return repo.NewModifier(MergeChangePolicy.Abort);
        }

        public string GetDocumentLink(Guid id, long versionTime)
        {
            return Base64.EncodeDocumentLink(id, versionTime);
        }

        public IDocumentInfo CreateDocumentInfoForNewFile(string fileName, Stream stream)
        {
            // A new file gets the current UTC time for created, accessed and modified; the stream
            // is returned as is on every read.
            return new DocumentInfo(fileName, () => stream, DateTime.UtcNow, DateTime.UtcNow, DateTime.UtcNow);
        }

        public IDocumentInfo CreateDocumentInfo(string fileName, Stream stream, INFile file)
        {
            return new DocumentInfo(fileName, () => stream, file.Created, file.Accessed, file.Modified);
        }

        public Stream GetStreamFromDescription(string description)
        {
            var stream = new MemoryStream();
            // The writer is flushed and the content copied before disposing the writer also closes
            // the underlying stream.
            using (var writer = new StreamWriter(stream))
            {
                writer.Write(description);
                writer.Flush();
                return stream.CreateMemoryStream();
            }
        }
    }
}
