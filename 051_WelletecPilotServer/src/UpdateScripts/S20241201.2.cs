/*
 * Creates mediator records for files that objects reference but that no archive's mediator rows
 * list. Each such file is looked up in the configured archives, writable ones first. It is
 * recorded against the first archive that holds it, or against the first archive in the list with
 * a warning when none does.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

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
            using var faMediatorSelector = new FAMediatorFilesSelector(connection.AsConnectionPool());
            using var faMediatorFilesUpdater = new FArMediatorFilesUpdater(connection);
            using var objectSelectorLimit = new ObjectsAllSelectorLimitOld(connection.AsConnectionPool());

            // OrderByDescending on a bool puts writable archives first, which sets both the probe
            // order and the fallback archive.
            var fileArchives = _fileArchives
                .OrderByDescending(x => x.IsWritable)
                .Select(x => new FileArchive(x.Folder, x.Id, true)).ToList();

            var fileInfosList = new List<(Guid fileId, Guid objectId, Guid faId)>();
            foreach (var fa in _fileArchives)
                fileInfosList.AddRange(await faMediatorSelector.SelectAsync(fa.Id));

            // Keyed by file id alone, so ToDictionary throws if one file id appears in rows of two
            // archives or two objects.
            var fileInfos = fileInfosList.ToDictionary(x => x.fileId);

            foreach (var obj in objectSelectorLimit.Enumerate(CancellationToken.None))
            {
                // Distinct, so a file kept across several snapshots of one object is handled once.
                var fileIds = obj.AllSnapshots().SelectMany(x => x.Files).Select(x => x.Id).Distinct();
                foreach (var fileId in fileIds)
                {
                    if (!fileInfos.ContainsKey(fileId))
                    {
                        IFileArchiveAsync fa = null;
                        foreach (var fileArchive in fileArchives)
                        {
                            // Item1 of the ExistsAsync result is the found flag, and the first
                            // archive reporting true is chosen.
                            var existrResult = await fileArchive.ExistsAsync(fileId);
                            if (existrResult.Item1)
                            {
                                fa = fileArchive;
                                break;
                            }
                        }

                        if (fa == null)
                        {
                            // First throws if no archives are configured.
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
