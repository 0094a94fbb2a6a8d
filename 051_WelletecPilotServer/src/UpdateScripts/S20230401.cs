/*
 * Removes stale rows from the file-archive mediator table, which links each file to an object and
 * an archive. It reads every mediator row for each configured archive and groups the file ids by
 * object. It then walks all stored objects and marks any mapped file that no snapshot of that
 * object references. Rows whose object never turns up in the enumeration are left alone. The
 * deletions run only after the selectors are disposed, and the number of marked rows is logged as
 * a warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.Server.Core;
using System.Data.SQLite;
using log4net;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20230401 : DatabaseUpdateScript
    {
        /// <summary>
        /// Archive parameters whose ids select which mediator rows are read; the list is not
        /// changed here.
        /// </summary>
        private readonly List<IFileArchiveParameter> _fileArchives;

        public S20230401(List<IFileArchiveParameter> fas)
        {
            _fileArchives = fas;
        }

        public override int PragmaToVersion => 20230401;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            // A set, so a file id marked by more than one pass is deleted only once.
            var faentries2Delete = new HashSet<Guid>();

            using (var objectSelectorLimit = new ObjectsAllSelectorLimitOld(connection.AsConnectionPool()))
            using (var filesSelector = new FAMediatorFilesSelector(connection.AsConnectionPool()))
            {
                var fileInfosList = new List<(Guid fileId, Guid objectId, Guid fileArchiveId)>();
                foreach(var fileArchive in _fileArchives)
                {
                    fileInfosList.AddRange(await filesSelector.SelectAsync(fileArchive.Id));
                }

                // Maps each object id to the file ids the mediator table lists for it; an object
                // with rows in two archives gets one combined list.
                var objToFiles = new Dictionary<Guid, List<Guid>>();
                foreach (var tuple in fileInfosList)
                {
                    if (!objToFiles.TryGetValue(tuple.objectId, out var files))
                    {
                        files = new List<Guid>();
                        objToFiles[tuple.objectId] = files;
                    }
                    files.Add(tuple.fileId);
                }

                foreach (var obj in objectSelectorLimit.Enumerate())
                {
                    // Objects with no mediator rows have nothing to clean up.
                    if (!objToFiles.TryGetValue(obj.Id, out var files))
                        continue;

                    // Collects the file ids from all of the object's snapshots, so a file that
                    // only an older snapshot uses still counts as in use and is kept.
                    var fileIds = new HashSet<Guid>(obj.AllSnapshots().SelectMany(x => x.Files).Select(x => x.Id));
                    foreach (var fileId in files)
                    {
                        if (!fileIds.Contains(fileId))
                            faentries2Delete.Add(fileId);
                    }
                }
            }

            if (faentries2Delete.Count > 0)
                LogManager.GetLogger(typeof(S20230401)).Warn($"S20230401 detected {faentries2Delete.Count} entries for mediator table cleanup");

            // Runs after the using block above has closed, so the reading selectors are released
            // before any rows are deleted.
            using (var faEntryDeleter = new FAMediatorFilesDeleter(connection))
            {
                foreach (var fileGuid in faentries2Delete)
                    await faEntryDeleter.DeleteAsync(fileGuid);
            }
        }
    }
}
