using System;
using System.Collections.Generic;
using System.IO;

namespace Welletec.Pilot.SDK
{
    /// <summary>
    /// Signs document files for automation, writing the signatures through the given modifier.
    /// </summary>
    public interface IAutomationSigner
    {
        void Sign(IObjectModifier modifier, Guid documentId, IFile file, Stream stream, ICertificate cert, IEnumerable<ISignatureRequest> signatureRequests);
    }
}
