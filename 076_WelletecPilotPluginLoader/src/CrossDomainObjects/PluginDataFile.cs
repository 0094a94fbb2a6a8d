/*
 * Builds a read-only IFile snapshot from a core NFile for use across AppDomains. Each of the
 * file's signatures is wrapped in a PluginDataSignature, so nested objects are also proxied rather
 * than exposed as core types.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.CrossDomainObjects
{
    internal class PluginDataFile : MarshalByRefObject, IFile
    {
        /// <summary>
        /// A null file is rejected before any field is read.
        /// </summary>
        public PluginDataFile(NFile file)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }
            Id = file.Id;
            Size = file.Size;
            Md5 = file.Md5;
            Name = file.Name;
            Modified = file.Modified;
            Created = file.Created;
            Accessed = file.Accessed;
            // Signatures are converted eagerly into a new list, so the collection is fixed at
            // construction. A file with no signatures gives an empty collection, and a null entry
            // makes PluginDataSignature throw ArgumentNullException.
            var list = new List<ISignature>(file.Signatures.Select(s => new PluginDataSignature(s)));
            Signatures = new ReadOnlyCollection<ISignature>(list);
        }

        public Guid Id { get; private set; }
        public long Size { get; private set; }
        public string Md5 { get; private set; }
        public string Name { get; private set; }
        public DateTime Modified { get; private set; }
        public DateTime Created { get; private set; }
        public DateTime Accessed { get; private set; }
        public ReadOnlyCollection<ISignature> Signatures { get; private set; }
    }
}
