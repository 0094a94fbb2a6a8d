/*
 * Stored file metadata: Guid, size, MD5 string, name, three timestamps and creator id, plus the
 * file's signatures and signature requests.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Welletec.Pilot.SDK
{
    public interface IFile
    {
        Guid Id { get; }
        long Size { get; }
        string Md5 { get; }
        string Name { get; }
        DateTime Modified { get; }
        DateTime Created { get; }
        DateTime Accessed { get; }
        ReadOnlyCollection<ISignature> Signatures { get; }
        IReadOnlyCollection<ISignatureRequest> SignatureRequests { get; }
        int CreatorId { get; }
    }
}
