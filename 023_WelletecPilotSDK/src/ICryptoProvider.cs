using System;
using System.Collections.Generic;
using System.IO;

namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// Signs document files with certificates of the public-key algorithm it serves.
    /// </summary>
    public interface ICryptoProvider : ISignatureValidator
    {
        void Sign(Guid documentId, IFile file, Stream stream, ICertificate cert, IEnumerable<ISignatureRequest> signatureRequests);
    }
}
