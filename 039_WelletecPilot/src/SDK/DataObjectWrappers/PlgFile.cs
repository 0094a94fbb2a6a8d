/*
 * Copies one file's id, size, hash, name, timestamps and creator id, and rebuilds each of its
 * signatures as a PlgSignature.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Welletec.Pilot.SDK.DataObjectWrappers
{
    [Serializable]
    public class PlgFile : IFile
    {
        public PlgFile(IFile file)
        {
            // A null file yields a copy with an empty Id, zero Size, and null Name, Md5 and
            // collections.
            if (file == null)
                return;

            Id = file.Id;
            Size = file.Size;
            Md5 = file.Md5;
            Name = file.Name;
            Modified = file.Modified;
            Created = file.Created;
            Accessed = file.Accessed;
            // Builds a fresh list with one PlgSignature per source signature, in order;
            // SignatureRequests below keeps the source's collection reference.
            Signatures = new ReadOnlyCollection<ISignature>(file.Signatures.Select(s => new PlgSignature(s)).ToList<ISignature>());
            SignatureRequests = file.SignatureRequests;
            CreatorId = file.CreatorId;
        }

        public Guid Id { get; }
        public long Size { get; }
        public string Md5 { get; }
        public string Name { get; }
        public DateTime Modified { get; }
        public DateTime Created { get; }
        public DateTime Accessed { get; }
        public ReadOnlyCollection<ISignature> Signatures { get; }
        public IReadOnlyCollection<ISignatureRequest> SignatureRequests { get; }
        public int CreatorId { get; }
    }
}
