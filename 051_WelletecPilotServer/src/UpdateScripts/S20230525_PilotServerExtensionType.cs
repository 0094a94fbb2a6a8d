using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using CoreExtensionType = Welletec.Pilot.Server.Core.UpdateScripts.S20230525_PilotServerExtensionType;

namespace Welletec.Pilot.Server.UpdateScripts
{
    public class S20230525_PilotServerExtensionType : DatabaseUpdateScript
    {
        private readonly List<IFileArchiveParameter> _fileArchives;
        /// <summary>
        /// Takes its version from the core script, so the two always report the same number.
        /// </summary>
        public override int PragmaToVersion => CoreExtensionType.Version;

        public S20230525_PilotServerExtensionType(List<IFileArchiveParameter> fas)
        {
            _fileArchives = fas;
        }

        /// <summary>
        /// Picks the first archive that the database table marks as writable, then finds the
        /// archive with the same id in the configured settings. Either lookup failing throws before
        /// anything is changed. The shared core update then receives selector and updater
        /// delegates, plus file-writing callbacks that store into that archive. Those archive
        /// writes are turned into blocking calls by waiting on each returned task. The core routine
        /// is also given the database file name and the archive id.
        /// </summary>
        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            var conentionPool = connection.AsConnectionPool();

            using var fileArchivesSelector = new FAListSelector(connection.AsConnectionPool());
            var faInfos = await fileArchivesSelector.SelectAsync();
            // If more than one archive is writable, the first one the selector returns wins.
            var faInfo = faInfos.FirstOrDefault(fa => fa.IsWritable);
            if (faInfo == default)
                throw new PilotServerException("Writable FA for pilot server ext migration does not exist in the Database table");

            // The table and the settings must agree: a writable archive recorded in the database
            // is useless here unless a folder for it is configured.
            var fa = _fileArchives.FirstOrDefault(fa => fa.Id == faInfo.Id);
            if (fa == null)
                throw new PilotServerException("Writable FA for pilot server ext migration does not exist in the Database settings");

            // Stays open until the method ends, so the callbacks passed below can write to it for
            // the whole core update.
            using var fileArchive = new FileArchive(fa.Folder, faInfo.Id, false);
            using (var objectSelector = new ObjectSelectorOld(conentionPool))
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            using (var metadataSelector = new MetadataSelector(conentionPool))
            using (var metadataUpdater = new MetadataUpdater(connection))
            using (var mediatorFilesUpdater = new FArMediatorFilesUpdater(connection))
            {
                await CoreExtensionType.UpdateAsync(objectSelector.SelectAsync,
                                  objectUpdater.UpdateAsync,
                                  metadataSelector.SelectAsync,
                                  metadataUpdater.UpdateAsync,
                                  (id, buffer, pos) => fileArchive.PutFileChunkAsync(id, buffer, pos).GetAwaiter().GetResult(),
                                  body => fileArchive.PutFileInArchiveAsync(body).GetAwaiter().GetResult(),
                                  mediatorFilesUpdater.UpdateAsync,
                                  connection.FileName,
                                  fileArchive.Id);
            }
        }
    }
}
