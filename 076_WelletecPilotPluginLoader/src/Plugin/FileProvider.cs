/*
 * Exposes the host's IFileProvider to plugins as a MEF export of IFileProvider. Existence checks,
 * completeness checks and read streams are forwarded by file id unchanged.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.Plugin
{
    [Export(typeof(IFileProvider))]
    public class FileProvider : MarshalByRefObject, IFileProvider
    {
        private readonly IFileProvider _fileProvider;

        public FileProvider(IFileProvider fileProvider)
        {
            _fileProvider = fileProvider;
        }

        public bool Exists(Guid fileId)
        {
            return _fileProvider.Exists(fileId);
        }

        public bool IsFull(Guid fileId)
        {
            return _fileProvider.IsFull(fileId);
        }

        /// <summary>
        /// The Stream comes straight from the inner provider, with no buffering or copying here.
        /// This class keeps the default remoting lease.
        /// </summary>
        public Stream OpenRead(Guid fileId)
        {
            return _fileProvider.OpenRead(fileId);
        }
    }
}
