/*
 * Creates the files table and fills it with one call per file found in any snapshot of every
 * stored object, recording that object's id and type id. Files come from AllSnapshots, so a file
 * listed in several snapshots of one object is passed to FileUpdater once per occurrence.
 */
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage.UpdateScripts
{
    internal class S20210903 : UpdateDatabaseScript
    {
        public override long Version { get; } = 20210903;

        private const string CREATE_TABLE = @"
CREATE TABLE IF NOT EXISTS [files] (
    [file_id] GUID PRIMARY KEY,
    [object_id] GUID,
    [type_id] INTEGER
);";

        public override void PreUpdate(SQLiteConnection connection)
        {
            using (var cmd = new SQLiteCommand(CREATE_TABLE, connection) { CommandType = CommandType.Text })
            {
                cmd.ExecuteNonQuery();
            }

            using (var objectsAllSelector = new ObjectsAllSelectorLimit(connection))
            using (var fileUpdater = new FileUpdater(connection))
            {
                foreach (var obj in objectsAllSelector.Enumerate(CancellationToken.None))
                {
                    var files = obj.AllSnapshots().SelectMany(x => x.Files);
                    foreach (INFile file in files)
                    {
                        // file_id is the table's primary key, so each file id can occupy at most
                        // one row however many times it is passed here.
                        fileUpdater.Update(file.Id, obj.Id, obj.TypeId);
                    }
                }
            }
        }
    }
}
