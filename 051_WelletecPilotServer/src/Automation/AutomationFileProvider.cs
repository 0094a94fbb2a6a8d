/*
 * Adapts an IFileArchiveAsync to the automation file provider interface. Exists blocks on the
 * async check and keeps only the first element of its tuple. Reads pass AdminFileAccess.Instance
 * as the access argument.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.ServerExtensions.SDK;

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
            var (isExists, _) = _fileArchive.ExistsAsync(fileId).GetAwaiter().GetResult();
            return isExists;
        }

        public async Task<(bool, Guid)> ExistsAsync(Guid fileId)
        {
            return await _fileArchive.ExistsAsync(fileId);
        }

        public async Task<Stream> OpenReadAsync(Guid fileId)
        {
            return await _fileArchive.OpenReadAsync(fileId, AdminFileAccess.Instance);
        }
    }
}
