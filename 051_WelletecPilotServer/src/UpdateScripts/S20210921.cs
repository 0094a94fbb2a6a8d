/*
 * Creates the interitable_access table in the main database and then fills it from each object's
 * access list. Objects are enumerated through ObjectsAllSelectorLimitOld driven by
 * ObjectsAllGuidsSelector. Inheritable records taken from another object are dropped, and the
 * object is saved through ObjectUpdaterOld. The inheritable records still on the object are then
 * written under its id through InheritableAccessUpdater.
 */
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Core = Welletec.Pilot.Core.UpdateScripts;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20210921 : DatabaseUpdateScript
    {
        private const string CREATE_TABLE_SCRIPT = @"
CREATE TABLE IF NOT EXISTS [interitable_access](
  [object_id] UNIQUEIDENTIFIER PRIMARY KEY NOT NULL UNIQUE, 
  [access] BLOB NOT NULL);
";

        public override int PragmaToVersion => 20210921;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var command = new SQLiteCommand(CREATE_TABLE_SCRIPT, connection))
            {
                command.CommandType = CommandType.Text;
                await command.ExecuteNonQueryAsync();
            }

            var connectionPool = connection.AsConnectionPool();
            using(var guidsSelector = new ObjectsAllGuidsSelector(connectionPool))
            using(var selectorLimit = new ObjectsAllSelectorLimitOld(connectionPool))
            using(var objectUpdater = new ObjectUpdaterOld(connection))
            using(var inheritableAccessUpdater = new InheritableAccessUpdater(connection))
            {
                var objects = selectorLimit.EnumerateToUpdate(guidsSelector);
                foreach (var obj in objects)
                {
                    var isUpdated = false;
                    // Iterates over a copy so that records can be removed from obj.Access inside
                    // the loop.
                    foreach (var record in obj.Access.ToList())
                    {
                        if (!record.Access.IsInheritable)
                            continue;

                        // Example: object X loses an inheritable record whose source is its parent
                        // P, while an inheritable record whose source is X stays and is copied
                        // into the new table.
                        if (record.InheritanceSource != obj.Id)
                        {
                            obj.Access.Remove(record);
                            isUpdated = true;
                        }
                    }

                    if(isUpdated)
                        await objectUpdater.UpdateAsync(obj);

                    var inheritableAccess = obj.Access.Where(x => x.Access.IsInheritable).ToList();
                    // Objects left with no inheritable records get no row in the table.
                    if(inheritableAccess.Any())
                        await inheritableAccessUpdater.UpdateAsync(obj.Id, inheritableAccess);
                }
            }
        }
    }
}
