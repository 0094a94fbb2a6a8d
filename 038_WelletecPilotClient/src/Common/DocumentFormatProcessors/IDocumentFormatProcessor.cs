/*
 * Updates a document's properties inside a stream from a dictionary of strings.
 */
using System.Collections.Generic;
using System.IO;

namespace Welletec.Pilot.Client.Common.DocumentFormatProcessors
{
    public interface IDocumentFormatProcessor
    {
        void UpdateDocumentProperties(Stream stream, Dictionary<string, string> properties);
    }
}
