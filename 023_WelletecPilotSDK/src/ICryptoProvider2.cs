using System;
using System.IO;
using System.Threading.Tasks;

namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// Signs document files and reads signatures back; what it reads it reports to the listener.
    /// </summary>
    public interface ICryptoProvider2 : ISignatureValidator
    {
        Task SignAsync(IObjectModifier modifier, Guid documentId, IFile file, Stream stream, ICertificate cert, ISignatureRequest signatureRequest);
        void ReadImportedSignature(Stream file, byte[] sigBase64, IImportedSignatureListener listener);
        void ReadSignature(IDataObject document, Stream stream, IFilesSnapshot snapshot, ISignatureRequest signatureRequest, IReadSignatureListener listener);
    }
}
