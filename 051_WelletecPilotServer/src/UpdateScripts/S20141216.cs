/*
 * Writes the task-root object, with id DObject.TaskRootId, type id 0 and a creation time of now in
 * UTC. It gives org unit 0 one access record that never expires and is inherited by the whole
 * subtree. The access level is the raw value 199 cast to AccessLevel.
 */
using System;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20141216 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20141216;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var oupdater = new ObjectUpdaterOld(connection))
            {
                var taskRoot = new DObject
                {
                    Id = DObject.TaskRootId,
                    CreatorId = 0,
                    LastChange = 0,
                    TypeId = 0,
                    Created = DateTime.UtcNow
                };
                taskRoot.Access.AddDistinct(new AccessRecord(
                    0, 0, 
                    Guid.Empty, 
                    new Access((AccessLevel)199, DateTime.MaxValue, AccessInheritance.InheritWholeSubtree, 0))
                );
                await oupdater.UpdateAsync(taskRoot);
            }
        }
    }
}
