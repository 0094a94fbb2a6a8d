using System;
using System.IO;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.BimServer.Process.ObjectCreate
{
    /// <summary>
    /// The document of a file this server wrote (a collision or model check result), to attach to
    /// an object under the given name. The file is read when the document is sent.
    /// </summary>
    internal static class DocumentInfoExtensions
    {
        public static DocumentInfo CreateDocumentInfo(string name, string path, DateTime creationTimeUtc, DateTime lastAccessTimeUtc, DateTime lastWriteTimeUtc)
        {
            return new DocumentInfo(name, () => File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite),
                creationTimeUtc, lastAccessTimeUtc, lastWriteTimeUtc);
        }
    }
}
