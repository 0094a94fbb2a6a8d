/*
 * Exposes a file provider to other application domains through a by-reference proxy, exported
 * through MEF under IFileProvider. Every call forwards unchanged to the wrapped provider, with no
 * checks or translation of its own.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Security.Permissions;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginObjects
{
    [Export(typeof(IFileProvider))]
    public class FileProvider : MarshalByRefObject, IFileProvider, IDisposable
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
        /// Stream derives from MarshalByRefObject, so a caller in another domain reads the returned
        /// stream through a proxy rather than a copy.
        /// </summary>
        public Stream OpenRead(IFile file)
        {
            return _fileProvider.OpenRead(file);
        }

        /// <summary>
        /// pos and count reach the wrapped provider unchecked, so the rules for valid ranges are
        /// its own.
        /// </summary>
        public byte[] GetRemoteFileChunk(Guid fileId, long pos, int count)
        {
            return _fileProvider.GetRemoteFileChunk(fileId, pos, count);
        }

        public long GetFileSizeOnDisk(Guid fileId)
        {
            return _fileProvider.GetFileSizeOnDisk(fileId);
        }

        public void DeleteLocalFile(Guid fileId)
        {
            _fileProvider.DeleteLocalFile(fileId);
        }

        [SecurityPermission(SecurityAction.Demand, Infrastructure = true)]
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Releases nothing and does not dispose the wrapped provider.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
