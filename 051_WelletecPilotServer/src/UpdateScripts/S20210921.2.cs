/*
 * Adds the interitable_access table and fills it from the objects in the main database.
 * Inheritable access records that came from another object are stripped from each object, and the
 * object is saved only if that changed it. The inheritable records that remain, whose source is
 * the object itself, are written to the new table under the object's id. Objects with no such
 * records get no row.
 */
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20210921 : DatabaseUpdateScript
    {
        private const string CREATE_TABLE_SCRIPT =
            @"
CREATE TABLE IF NOT EXISTS [interitable_access](
  [object_id] UNIQUEIDENTIFIER PRIMARY KEY NOT NULL UNIQUE, 
  [access] BLOB NOT NULL);
";

        public override int PragmaToVersion
        {
            get
            {
                return 20210921;
            }
        }

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            // IF NOT EXISTS lets this statement succeed when the table is already there.
            using (var command = new SQLiteCommand(CREATE_TABLE_SCRIPT, connection))
            {
                command.CommandType = CommandType.Text;
                await command.ExecuteNonQueryAsync();
            }

            var connectionPool = connection.AsConnectionPool();
            using (var guidsSelector = new ObjectsAllGuidsSelector(connectionPool))
            using (var selectorLimit = new ObjectsAllSelectorLimitOld(connectionPool))
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            using (var inheritableAccessUpdater = new InheritableAccessUpdater(connection))
            {
                foreach (var obj in selectorLimit.EnumerateToUpdate(guidsSelector, CancellationToken.None, 10000))
                {
                    var isModify = false;
                    // ToList takes a copy, so records can be removed from obj.Access inside the
                    // loop without changing the collection being enumerated.
                    foreach (var accessRecord in obj.Access.ToList())
                    {
                        // Example: object X holding a record inherited from parent P (source P)
                        // loses it, while a record X set itself as inheritable (source X) stays.
                        if (accessRecord.Access.IsInheritable && accessRecord.InheritanceSource != obj.Id)
                        {
                            obj.Access.Remove(accessRecord);
                            isModify = true;
                        }
                    }

                    if (isModify)
                    {
                        await objectUpdater.UpdateAsync(obj);
                    }

                    var inheritableAccess = obj.Access.Where(x => x.Access.IsInheritable).ToList();
                    if (inheritableAccess.Any())
                    {
                        await inheritableAccessUpdater.UpdateAsync(obj.Id, inheritableAccess);
                    }
                }
            }
        }
    }
}
