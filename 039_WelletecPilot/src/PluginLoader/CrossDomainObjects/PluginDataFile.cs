/*
 * A settable description of a stored file for plugins. Unlike most sibling classes it does not
 * derive from MarshalByRefObject.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.CrossDomainObjects
{
    public class PluginDataFile : IFile
    {
        public Guid Id { get; set; }
        public long Size { get; set; }
        public string Md5 { get; set; }
        public string Name { get; set; }
        public DateTime Modified { get; set; }
        public DateTime Created { get; set; }
        public DateTime Accessed { get; set; }

        /// <summary>
        /// Builds a new read-only list on every read by casting each SignatureRequests item to
        /// ISignature. A null SignatureRequests throws, and an item that is not an ISignature
        /// throws InvalidCastException.
        /// </summary>
        [Obsolete("Use the SignatureRequests property instead")]
        public ReadOnlyCollection<ISignature> Signatures => new ReadOnlyCollection<ISignature>(SignatureRequests.Cast<ISignature>().ToList());

        public IReadOnlyCollection<ISignatureRequest> SignatureRequests { get; set; }
        public int CreatorId { get; set; }
        public Guid StateId { get; set; }
    }
}
