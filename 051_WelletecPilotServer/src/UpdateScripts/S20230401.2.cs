/*
 * Removes file-archive mediator records whose file is no longer referenced by the owning object.
 * Mediator rows from each configured archive are loaded and grouped by object id. Each stored
 * object is then enumerated, and its snapshot file ids are compared with its group. Ids found only
 * in the mediator rows are deleted once the selectors are disposed, and a warning gives their
 * count.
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
using log4net;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20230401 : DatabaseUpdateScript
    {
        private readonly List<IFileArchiveParameter> _fileArchives;

        public S20230401(List<IFileArchiveParameter> fas)
        {
            _fileArchives = fas;
        }

        public override int PragmaToVersion => 20230401;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            // A set, so a file id listed more than once for an object is deleted only once.
            HashSet<Guid> faentries2Delete = new();
            using (var objectSelectorLimit = new ObjectsAllSelectorLimitOld(connection.AsConnectionPool()))
            using (var filesSelector = new FAMediatorFilesSelector(connection.AsConnectionPool()))
            {
                List<(Guid fileId, Guid objectId, Guid faId)> fileInfosList = new();
                foreach (var fa in _fileArchives)
                    fileInfosList.AddRange(await filesSelector.SelectAsync(fa.Id));

                // Groups file ids by owning object; e.g. rows (f1,o1),(f2,o1),(f3,o2) give
                // o1→[f1,f2] and o2→[f3]. The archive id is not used here.
                Dictionary<Guid, List<Guid>> fileInfosDict = new();
                foreach (var (fileId, objectId, faId) in fileInfosList)
                {
                    if (!fileInfosDict.TryGetValue(objectId, out var fileIds))
                    {
                        fileIds = new List<Guid>();
                        fileInfosDict[objectId] = fileIds;
                    }

                    fileIds.Add(fileId);
                }

                foreach (var obj in objectSelectorLimit.Enumerate(CancellationToken.None))
                {
                    // Objects without mediator rows have nothing to compare. Rows whose object is
                    // never enumerated are left as they are.
                    if (!fileInfosDict.TryGetValue(obj.Id, out var fileIdsWMediatorRecord)) continue;
                    // Covers every snapshot of the object, so a file still used by any older
                    // snapshot keeps its record.
                    HashSet<Guid> fileIdsReal = new(obj.AllSnapshots().SelectMany(x => x.Files).Select(x => x.Id));
                    foreach (var fileId in fileIdsWMediatorRecord)
                    {
                        if (!fileIdsReal.Contains(fileId))
                            faentries2Delete.Add(fileId);
                    }
                }
            }

            if (faentries2Delete.Count > 0)
            {
                LogManager.GetLogger(typeof(S20230401)).Warn($"S20230401 detected {faentries2Delete.Count} entries for mediator table cleanup");
            }
            using var faEntryDeleter = new FAMediatorFilesDeleter(connection);
            foreach (var faentryId in faentries2Delete)
                await faEntryDeleter.DeleteAsync(faentryId);
        }
    }
}
