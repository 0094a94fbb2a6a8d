/*
 * Read-only file entry with id, size, MD5 hash, name, modified, created and accessed times,
 * signature requests, creator, injected file ids, deleted flag and StateId; it offers a DFile both
 * as Dto and through Clone.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.DataClasses
{
    public interface INFile : IProvideDto<DFile>, IClonableTo<DFile>
    {
        Guid Id { get; }

        long Size { get; }

        Md5 Md5 { get; }

        string Name { get; }

        DateTime Modified { get; }

        DateTime Created { get; }

        DateTime Accessed { get; }

        [Obsolete("Use the SignatureRequests property instead")]
        IReadOnlyList<INSignature> Signatures { get; }

        IReadOnlyList<INSignatureRequest> SignatureRequests { get; }

        int CreatorId { get; }

        IReadOnlyList<Guid> InjectedFiles { get; }

        bool IsDeleted { get; }

        /// <summary>
        /// File type id
        /// </summary>
        Guid StateId { get; }
    }
}
