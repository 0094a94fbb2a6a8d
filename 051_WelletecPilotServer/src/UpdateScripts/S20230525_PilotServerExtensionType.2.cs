/*
 * Runs the shared pilot-server-extension migration against this server's database and its writable
 * file archive. The writable archive is taken from the database archive list and matched by id to
 * the configured archive parameters. Selector, updater and archive-write callbacks are then handed
 * to the Core routine, together with the database file name and the archive id.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.Core.UpdateScripts.Tools;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.UpdateScripts
{
    public class S20230525_PilotServerExtensionType : DatabaseUpdateScript
    {
        private readonly List<IFileArchiveParameter> _fileArchives;

        /// <summary>
        /// Taken from the Core routine's Version, so the recorded target always matches the shared
        /// migration.
        /// </summary>
        public override int PragmaToVersion => Core.UpdateScripts.S20230525_PilotServerExtensionType.Version;

        public S20230525_PilotServerExtensionType(List<IFileArchiveParameter> fas)
        {
            _fileArchives = fas;
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            IConnectionPool connectionPool = connection.AsConnectionPool();
            using FAListSelector faSelector = new(connection.AsConnectionPool());
            var faInfos = await faSelector.SelectAsync();
            // Only the first writable archive in the table is used. If it is missing from the
            // table or from the settings, the migration stops with PilotServerException.
            var faInfo = faInfos.FirstOrDefault(fa => fa.IsWritable);
            if (faInfo == default) throw new DataClasses.PilotServerException("Writable FA for pilot server ext migration does not exist in the Database table");
            var fa = _fileArchives.FirstOrDefault(fa => fa.Id == faInfo.Id);
            if (fa == null) throw new DataClasses.PilotServerException("Writable FA for pilot server ext migration does not exist in the Database settings");

            using FileArchive fileArchive = new(fa.Folder, faInfo.Id, false);

            using ObjectSelectorOld objectSelector = new ObjectSelectorOld(connectionPool);
            using ObjectUpdaterOld objectUpdater = new ObjectUpdaterOld(connection);
            using MetadataSelector metadataSelector = new MetadataSelector(connectionPool);
            using MetadataUpdater metadataUpdater = new MetadataUpdater(connection);
            using FArMediatorFilesUpdater mediatorUpdater = new(connection);
            // The archive-write callbacks block on the async calls with GetAwaiter().GetResult(),
            // so each chunk or file is stored before the Core routine continues.
            await Core.UpdateScripts.S20230525_PilotServerExtensionType.UpdateAsync(objectSelector.SelectAsync,
                objectUpdater.UpdateAsync, metadataSelector.SelectAsync, metadataUpdater.UpdateAsync,
                (id, buffer, pos) => fileArchive.PutFileChunkAsync(id, buffer, pos).GetAwaiter().GetResult(),
                fileBody =>
                {
                    // The write completes before the delegate returns.
                    fileArchive.PutFileInArchiveAsync(fileBody).GetAwaiter().GetResult();
                }
                , mediatorUpdater.UpdateAsync, connection.FileName, fileArchive.Id);
        }
    }
}
