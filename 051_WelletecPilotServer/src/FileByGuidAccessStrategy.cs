/*
 * Picks which file archive serves a file. For a read, it looks up the file's archive id in
 * storage, checks the caller's access to the owning object, and then finds that archive among the
 * container's archives. Writes and uploads share one selection, which prefers an archive that
 * holds the file as a temporary file.
 */
using System;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using log4net;

namespace Welletec.Pilot.Server
{
    class FileByGuidAccessStrategy : IFileByGuidAccessStrategy
    {
        const string FAS_NO_FILE_ENTRY_IN_DB = "FileArchives: File not found. file [{0}] user [{1}]";
        const string FAS_NO_FA_ID_IN_FAS = "FileArchives: Archive with the id [{0}] from mediator table is missed. User {1}";
        const string FAS_NO_ACCESS = "FileArchives: Access denied. file [{0}] user [{1}]";
        const string FAS_ARCHIVE_UNAVAILABLE = "FileArchives: File archive is unavailable. file [{0}]. See the server log for details.";

        private readonly IServerStoragePool _serverStorage;
        private readonly IFileArchivesContainer _container;

        public FileByGuidAccessStrategy(IServerStoragePool storage, IFileArchivesContainer container)
        {
            _serverStorage = storage;
            _container = container;
        }       

        public async System.Threading.Tasks.Task<IFileArchiveAsync> GetFAforReadAsync(Guid fileId, IFileAccess fileAccess)
        {          
            var info = await _serverStorage.Reader.GetFaInfoByFileAsync(fileId);

            // Both ids at their default mean storage has no row for this file, so it is reported
            // as not found before any access check.
            if (info.ObjectId == default && info.FaId == default)
                throw new PilotServerNotFoundException(string.Format(FAS_NO_FILE_ENTRY_IN_DB, fileId, fileAccess.UserLogin));

            if (!await fileAccess.ValidateAccessAsync(fileId, info.ObjectId))
                throw new PilotServerAccessDeniedException(string.Format(FAS_NO_ACCESS, fileId, fileAccess.UserLogin));

            // Storage may name an archive that the container does not hold. The detailed id goes
            // only to the log, and the caller sees a generic unavailable message.
            var faRead = _container.Archives.FirstOrDefault(fa => fa.Id == info.FaId);
            if (faRead == null)
            {
                Logger.Error($"{string.Format(FAS_NO_FA_ID_IN_FAS, info.FaId, fileAccess.UserLogin)}. File [{fileId}]");
                throw new PilotServerException(string.Format(FAS_ARCHIVE_UNAVAILABLE, fileId));
            }

            return faRead;
        }

        public IFileArchiveAsync GetFAforWrite(Guid fileId)
        {
            var archives = _container.Archives;
            // With a single archive there is no choice to make, so the temporary-file checks are
            // skipped.
            if (archives.Count == 1)
                return archives.First();

            var defaultWritable = _container.Writable;
            if (defaultWritable.IsTemp(fileId))
                return defaultWritable;

            // The default writable archive is checked first, then any archive that holds the file
            // as temporary, and otherwise the default writable archive is returned.
            var tempFa = archives.FirstOrDefault(faInfo => faInfo.IsTemp(fileId));
            if (tempFa != null)
                return tempFa;

            return defaultWritable;
        }

        public IFileArchiveAsync GetFAforUpload(Guid fileId)
        {
            return GetFAforWrite(fileId);
        }

        static readonly ILog Logger = LogManager.GetLogger(typeof(FileByGuidAccessStrategy));
    }
}
