/*
 * Sets up file archive bookkeeping in the main database. It creates the mediator table and records
 * each distinct file found in any snapshot of each object against a single archive id. It then
 * creates the archive list table and inserts that archive as one entry. The archive id comes from
 * the first configured archive, or is a new random Guid when no list was passed. The mediator fill
 * finishes over all objects before the list is created, and the archive's name is Russian or
 * English depending on the metadata's codings.
 */
using Welletec.Pilot.Server.Core;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using System.Collections.Generic;
using System.Linq;
using log4net;
using System;
using Welletec.Pilot.Core.UpdateScripts.Tools;

namespace Welletec.Pilot.Server.UpdateScripts;
internal class S20221101 : DatabaseUpdateScript
{
    public override int PragmaToVersion => 20221101;

    private readonly ILog _logger = LogManager.GetLogger(typeof(S20221101));
    private readonly List<IFileArchiveParameter> _fileArchives;

    public S20221101(List<IFileArchiveParameter> fas)
        => _fileArchives = fas;

    public override async Task UpdateMainAsync(SQLiteConnection connection)
    {
        var uniqueFileArchiveGuid = Guid.NewGuid();
        if (_fileArchives != null)
        {
            // First throws on an empty list, and only the first archive is used even when several
            // are configured.
            uniqueFileArchiveGuid = _fileArchives.First().Id;
            _logger.Info($"@{connection.DataSource}: FA MEDIATOR id ({uniqueFileArchiveGuid}) is set from the FA ({_fileArchives.First().Folder})");
        }
        else
            _logger.Info("@" + connection.DataSource + ": FA MEDIATOR id is not set from the FA (==NULL)");

        CreateFaMediatorTable(connection, uniqueFileArchiveGuid);

        var haveCyrillicCoding = HaveCyrillicDomain(connection);
        await CreateFaListTableAsync(connection, uniqueFileArchiveGuid, haveCyrillicCoding);
    }

    private void CreateFaMediatorTable(SQLiteConnection connection, Guid uniqueFileArchiveGuid)
    {
        using (var creator = new FAMediatorCreator(connection))
            creator.Execute();

        long cnt = 0;
        var pool = connection.AsConnectionPool();

        using var selectOld = new ObjectsAllSelectorLimitOld(pool);

        using var faMediatorChecker = new FAMediatorFilesAdderNonstrict(connection);

        var IDsOfFiles = new HashSet<Guid>();
        foreach (var obj in selectOld.Enumerate())
        {
            // The set is cleared for each object, so duplicates are skipped only within one
            // object; a file shared by two objects is added once for each.
            IDsOfFiles.Clear();

            var files = obj.AllSnapshots().SelectMany(x => x.Files);

            foreach (var file in files)
            {
                if (!IDsOfFiles.Contains(file.Id))
                {
                    // Each insert is awaited by blocking, which keeps the loop sequential; cnt
                    // counts these calls for the log line.
                    faMediatorChecker.AddAsync(file.Id, obj.Id, uniqueFileArchiveGuid).GetAwaiter().GetResult();
                    IDsOfFiles.Add(file.Id);
                    ++cnt;
                }
            }
        }

        _logger.Info($"@{connection.DataSource}: FA MEDIATOR table is initialized with {cnt} file records.");
    }

    private async Task CreateFaListTableAsync(SQLiteConnection connection, Guid uniqueFileArchiveGuid, bool isCyrillic)
    {
        // Any failure while creating or filling the archive list is written to the console and
        // rethrown, so the upgrade stops.
        try
        {
            using FAListCreator faListCreator = new FAListCreator(connection);
            using FAListEntryInserter faListInserter = new FAListEntryInserter(connection);
            await faListCreator.CreateAsync();
            string faName = isCyrillic ? "Файловый архив 1" : "File Archive 1";
            // The entry is stamped with local time, not UTC.
            await faListInserter.InsertAsync(uniqueFileArchiveGuid, faName, DateTime.Now, true);
        }
        catch (Exception ex)
        {
            System.Console.WriteLine(ex);
            throw;
        }
    }

    private static bool HaveCyrillicDomain(SQLiteConnection connection)
    {
        using var selector = new MetadataSelector(connection.AsConnectionPool());
        // The metadata read blocks synchronously, and the Cyrillic test itself is left to
        // S20170519.HasCyrillicCodings.
        var metadata = selector.SelectAsync().GetAwaiter().GetResult();
        return S20170519.HasCyrillicCodings(metadata);
    }
}
