/*
 * Gives automation code access to a file archive: existence checks and read streams.
 */
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.ServerExtensions.SDK;
using System;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.Automation
{
    class AutomationFileProvider : IAutomationFileProvider
    {
        private readonly IFileArchiveAsync _fileArchive;

        public AutomationFileProvider(IFileArchiveAsync fileArchive)
        {
            _fileArchive = fileArchive;
        }

        public bool Exists(Guid fileId)
        {
            // The synchronous check blocks on the async one and keeps only the found flag.
            var (found, _) = _fileArchive.ExistsAsync(fileId).GetAwaiter().GetResult();
            return found;
        }

        public async Task<(bool found, Guid fileId)> ExistsAsync(Guid fileId)
        {
            return await _fileArchive.ExistsAsync(fileId);
        }

        public async Task<Stream> OpenReadAsync(Guid fileId)
        {
            // Every read is opened with the AdminFileAccess instance.
            return await _fileArchive.OpenReadAsync(fileId, AdminFileAccess.Instance);
        }
    }
}
