/*
 * Chooses the file archive that serves a file. For reads, it looks up which archive holds the
 * file, checks the caller's access and finds that archive in the container. For writes and
 * uploads, it picks the archive where the file is in temporary state and otherwise falls back to
 * the container's writable archive. Failures are reported as not found, access denied or a general
 * server error; the missing archive id is logged but left out of the thrown message.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Core;
using log4net;

namespace Welletec.Pilot.Server
{
    class FileByGuidAccessStrategy : IFileByGuidAccessStrategy
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(FileByGuidAccessStrategy));

        private const string FAS_NO_FILE_ENTRY_IN_DB = @"FileArchives: File not found. file [{0}] user [{1}]";
        private const string FAS_NO_FA_ID_IN_FAS = @"FileArchives: Archive with the id [{0}] from mediator table is missed. User {1}";
        private const string FAS_NO_ACCESS = @"FileArchives: Access denied. file [{0}] user [{1}]";
        private const string FAS_ARCHIVE_UNAVAILABLE = @"FileArchives: File archive is unavailable. file [{0}]. See the server log for details.";

        private readonly IServerStoragePool _serverStorage;
        private readonly IFileArchivesContainer _container;

        public FileByGuidAccessStrategy(IServerStoragePool storage, IFileArchivesContainer container)
        {
            _serverStorage = storage;
            _container = container;
        }

        public async Task<IFileArchiveAsync> GetFAforReadAsync(Guid fileId, IFileAccess fileAccess)
        {
            var info = await _serverStorage.Reader.GetFaInfoByFileAsync(fileId);

            // Both tuple parts at their default values means storage has no entry for the file.
            if (info.Item1 == default && info.Item2 == default)
            {
                throw new PilotServerNotFoundException(string.Format(FAS_NO_FILE_ENTRY_IN_DB, fileId, fileAccess.UserLogin));
            }

            // The first tuple part is passed to the access check, and the second identifies the
            // archive.
            if (!await fileAccess.ValidateAccessAsync(fileId, info.Item1))
            {
                throw new PilotServerAccessDeniedException(string.Format(FAS_NO_ACCESS, fileId, fileAccess.UserLogin));
            }

            var fa = _container.Archives.FirstOrDefault(archive => archive.Id == info.Item2);

            if (fa == null)
            {
                Logger.Error($"{string.Format(FAS_NO_FA_ID_IN_FAS, info.Item2, fileAccess.UserLogin)}. File [{fileId}]");
                throw new PilotServerException(string.Format(FAS_ARCHIVE_UNAVAILABLE, fileId));
            }

            return fa;
        }

        public IFileArchiveAsync GetFAforWrite(Guid fileId)
        {
            var archives = _container.Archives;

            // With a single archive, every write goes to it without any temp lookup.
            if (archives.Count == 1)
            {
                return archives.First();
            }

            // The writable archive is checked before the others; if no archive holds the file as
            // temp, the writable archive is returned anyway.
            var wt = _container.Writable;
            if (wt.IsTemp(fileId))
            {
                return wt;
            }

            var result = archives.FirstOrDefault(faInfo => faInfo.IsTemp(fileId));
            if (result != null)
            {
                return result;
            }

            return wt;
        }

        public IFileArchiveAsync GetFAforUpload(Guid fileId)
        {
            return GetFAforWrite(fileId);
        }
    }
}
