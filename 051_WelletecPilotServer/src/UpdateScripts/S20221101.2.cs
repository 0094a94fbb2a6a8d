/*
 * Sets up file archive bookkeeping in the main database at schema version 20221101.
 * UpdateMainAsync picks an archive id: the first configured archive's id, or a new random Guid
 * when the list is null. It then creates the mediator table and records each distinct file of
 * every object against that id. Last, it creates the archive list table with one writable entry
 * named in Russian or English. The language comes from the metadata codings through
 * S20170519.HasCyrillicCodings.
 */
using System.Data.SQLite;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.UpdateScripts;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20221101 : DatabaseUpdateScript
    {
        private readonly List<IFileArchiveParameter> _fileArchives;

        public override int PragmaToVersion => 20221101;

        private readonly ILog _logger = LogManager.GetLogger(typeof(S20221101));

        public S20221101(List<IFileArchiveParameter> fas)
        {
            _fileArchives = fas;
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            var uniqueFileArchiveGuid = Guid.NewGuid();
            if (_fileArchives != null)
            {
                // First throws on an empty but non-null list; only a null list keeps the random
                // Guid, which then matches no configured archive folder.
                uniqueFileArchiveGuid = _fileArchives.First().Id;
                _logger.Info($"@{connection.DataSource}: FA MEDIATOR id ({uniqueFileArchiveGuid}) is set from the FA ({_fileArchives.First().Folder})");
            }
            else
            {
                _logger.Info($"@{connection.DataSource}: FA MEDIATOR id is not set from the FA (==NULL)");
            }

            CreateFaMediatorTable(connection, uniqueFileArchiveGuid);

            var isCyrillic = HaveCyrillicDomain(connection);
            await CreateFaListTableAsync(connection, uniqueFileArchiveGuid, isCyrillic);
        }

        void CreateFaMediatorTable(SQLiteConnection connection, Guid uniqueFileArchiveGuid)
        {
            long count;

            // The mediator table is created before any file rows are added to it.
            using (FAMediatorCreator faMediatorCreator = new FAMediatorCreator(connection))
                faMediatorCreator.Execute();

            count = 0;
            using (ObjectsAllSelectorLimitOld objectsAllSelectorLimit = new ObjectsAllSelectorLimitOld(connection.AsConnectionPool()))
            using (FAMediatorFilesAdderNonstrict faMediatorFilesAdderNonstrict = new FAMediatorFilesAdderNonstrict(connection))
            {
                // The set is reused and cleared for each object, so a file shared by several
                // snapshots of one object is added once, while the same file id under another
                // object is added again.
                HashSet<Guid> ids = new HashSet<Guid>();
                foreach (INObject nObject in objectsAllSelectorLimit.Enumerate(CancellationToken.None))
                {
                    ids.Clear();
                    foreach (INFile nFile in nObject.AllSnapshots().SelectMany(x => x.Files))
                    {
                        if (ids.Contains(nFile.Id))
                            continue;

                        // Each add is waited on synchronously, and count tallies the adds made in
                        // this loop for the log line below.
                        faMediatorFilesAdderNonstrict.AddAsync(nFile.Id, nObject.Id, uniqueFileArchiveGuid).GetAwaiter().GetResult();
                        ids.Add(nFile.Id);
                        ++count;
                    }
                }
            }
            _logger.Info($"@{connection.DataSource}: FA MEDIATOR table is initialized with {count} file records.");
        }

        async Task CreateFaListTableAsync(SQLiteConnection connection, Guid uniqueFileArchiveGuid, bool isCyrillic)
        {
            // Failures here are written to the console and passed on, so the update stops
            // rather than advancing the version without the archive list.
            try
            {
                using (FAListCreator faListCreator = new FAListCreator(connection))
                using (FAListEntryInserter faListEntryInserter = new FAListEntryInserter(connection))
                {
                    await faListCreator.CreateAsync();
                    // The name "File Archive 1" marks this as the first archive, and it is
                    // registered as writable.
                    var name = isCyrillic ? "Файловый архив 1" : "File Archive 1";
                    // DateTime.Now stores local time as the entry's date.
                    await faListEntryInserter.InsertAsync(
                        uniqueFileArchiveGuid,
                        name,
                        DateTime.Now,
                        isWritable: true);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }

        static bool HaveCyrillicDomain(SQLiteConnection connection)
        {
            using (MetadataSelector metadataSelector = new MetadataSelector(connection.AsConnectionPool()))
                return S20170519.HasCyrillicCodings(metadataSelector.SelectAsync().GetAwaiter().GetResult());
        }
    }
}
