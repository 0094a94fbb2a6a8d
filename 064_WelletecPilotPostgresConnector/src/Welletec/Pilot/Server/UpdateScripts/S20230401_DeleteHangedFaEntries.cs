/*
 * Update script that removes file-archive mediator entries whose file is no longer listed in any
 * snapshot of its object. It gathers every (fileId, oid, stamp) record for each configured archive
 * and loads the object for each oid. A fileId is marked for deletion only when the object exists
 * but none of its snapshots lists that file. Marked ids are counted in a log warning and then
 * deleted one by one on the same connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using log4net;
using Npgsql;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.PostgresConnector.UpdateScripts;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts
{
    internal class S20230401_DeleteHangedFaEntries : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20230401;

        private readonly List<IFileArchiveParameter> _fileArchives;

        public S20230401_DeleteHangedFaEntries(List<IFileArchiveParameter> fas)
        {
            _fileArchives = fas;
        }

        public override async Task UpdateAsync(NpgsqlConnection connection)
        {
            // A set, so a fileId that appears in several records or archives is deleted only once.
            var faentries2Delete = new HashSet<Guid>();
            using ( ObjectSelectorOld objectSelector = new ObjectSelectorOld(connection) )
            {
                using (FAMediatorFilesSelector filesSelector = new FAMediatorFilesSelector(connection))
                {
                    var fileInfosList = new List< (Guid fileId, Guid oid, Guid stamp)>();

                    // Records from all archives are gathered before any object lookup starts.
                    foreach ( var fa in _fileArchives )
                    {
                        fileInfosList.AddRange( await filesSelector.SelectAsync(fa.Id) );
                    }
                    foreach ( (Guid fileId, Guid oid, Guid stamp) record in fileInfosList )
                    {
                        var dObject = await objectSelector.SelectAsync(record.oid);
                        // When the object is missing, the entry is kept rather than deleted.
                        if ( dObject == null )
                            continue;
                        // Searches the files of every snapshot returned by AllSnapshots, so a
                        // match in any snapshot keeps the entry. For example, a file listed only
                        // in an older snapshot is still kept.
                        var dFile = dObject.AllSnapshots().SelectMany(x => x.Files).FirstOrDefault(f => f.Id == record.fileId);
                        if ( dFile != null)
                            continue;
                        faentries2Delete.Add(record.fileId);
                    }
                }
            }
            if ( faentries2Delete.Count > 0 )
            {
                // The warning is logged only when at least one entry will be deleted.
                LogManager.GetLogger(typeof(S20230401_DeleteHangedFaEntries)).Warn($"S20230401 detected {faentries2Delete.Count} entries for mediator table cleanup");
            }
            // Runs after both selectors are disposed. With an empty set the loop does nothing.
            using (var faEntryDeleter = new FAMediatorFilesDeleter(connection))
            {
                foreach ( Guid entry in faentries2Delete )
                {
                    await faEntryDeleter.DeleteAsync(entry);
                }

            }
        }
    }
}
