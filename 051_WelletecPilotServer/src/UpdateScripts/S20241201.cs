/*
 * Fills in missing rows of the file-archive mediator table. It loads every existing row from all
 * configured archives, then walks each stored object's snapshot files. For each file with no row,
 * it looks for an archive that holds the file and records the object and that archive. Archives
 * are searched writable-first. A file found nowhere is mapped to the first archive in that order
 * and logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.Server.Core;
using System.Data.SQLite;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20241201 : DatabaseUpdateScript
    {
        private readonly List<IFileArchiveParameter> _fileArchives;

        public override int PragmaToVersion => 20241201;

        public S20241201(List<IFileArchiveParameter> fas)
        {
            _fileArchives = fas;
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var faMediatorSelector = new FAMediatorFilesSelector(connection.AsConnectionPool()))
            using (var faMediatorFilesUpdater = new FArMediatorFilesUpdater(connection))
            using (var objectSelectorLimit = new ObjectsAllSelectorLimitOld(connection.AsConnectionPool()))
            {
                // Sorting on IsWritable (true before false) puts writable archives first, so they
                // are searched first and fileArchives.First() is writable whenever any archive is.
                var fileArchives = _fileArchives.OrderByDescending(x => x.IsWritable).Select(x => new FileArchive(x.Folder, x.Id, true)).ToList();
                var fileInfosList = new List<(Guid fileId, Guid objectId, Guid fileArchiveId)>();
                foreach (var fileArchive in _fileArchives)
                {
                    fileInfosList.AddRange(await faMediatorSelector.SelectAsync(fileArchive.Id));
                }

                // ToDictionary throws if the same file id appears twice in the loaded rows, for
                // example in two archives.
                var fileInfos = fileInfosList.ToDictionary(x => x.fileId);

                foreach (var obj in objectSelectorLimit.Enumerate())
                {
                    // Distinct stops a file shared by several snapshots from being looked up and
                    // written more than once per object.
                    var fileIds = obj.AllSnapshots().SelectMany(x => x.Files).Select(x => x.Id).Distinct();

                    foreach (Guid fileId in fileIds)
                    {
                        // A file that already has a mediator row keeps its existing archive
                        // mapping.
                        if (fileInfos.ContainsKey(fileId))
                            continue;

                        //если есть в файловых хранилищах в базу не последнего, то ставим в database, если нет, то по умолчанию
                        IFileArchiveAsync fa = null;
                        foreach (var fileArchive in fileArchives)
                        {
                            // Only the existence flag is used; the second value of the tuple is
                            // discarded.
                            var (result, _) = await fileArchive.ExistsAsync(fileId);
                            if (result)
                            {
                                fa = fileArchive;
                                break;
                            }
                        }

                        if (fa == null)
                        {
                            // First throws if no archives are configured; otherwise the file gets
                            // a row even though no archive holds it.
                            fa = fileArchives.First();
                            DatabaseUpdater.Logger.Warn($"{fileId} is not found in any file archive and was mapped to the writable file archive {fa.Id}");
                        }
                        await faMediatorFilesUpdater.UpdateAsync(fileId, obj.Id, fa.Id);
                    }
                }
            }
        }
    }
}
